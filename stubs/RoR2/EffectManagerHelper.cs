// Stand-in for the game's RoR2.EffectManagerHelper (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>Marks an effect instance handed out by EffectManager's pooled path.</summary>
    public class EffectManagerHelper : MonoBehaviour
    {
    }
}
