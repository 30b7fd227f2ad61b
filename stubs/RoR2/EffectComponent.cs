// Stand-in for the game's RoR2.EffectComponent (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Placed on effect prefabs; a spawned effect receives its EffectData here, and takes the
    /// data's scale when applyScale is set.
    /// </summary>
    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public EffectData effectData;
    }
}
