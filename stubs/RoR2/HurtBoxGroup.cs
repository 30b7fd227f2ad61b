// Stand-in for the game's RoR2.HurtBoxGroup (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>All hurt boxes of a model, and the main one that stands for the body.</summary>
    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }
}
