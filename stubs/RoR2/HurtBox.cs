// Stand-in for the game's RoR2.HurtBox (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>A collider that takes hits for a body's health.</summary>
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;

        private void Awake()
        {
            if (!hurtBoxGroup) hurtBoxGroup = GetComponentInParent<HurtBoxGroup>();
            if (!healthComponent) healthComponent = GetComponentInParent<HealthComponent>();
        }
    }
}
