// Stand-in for the game's RoR2.Orbs.Orb (the game is not available here).
using UnityEngine;

namespace RoR2.Orbs
{
    /// <summary>
    /// Something that travels from <see cref="origin"/> to <see cref="target"/> and acts on
    /// arrival. <see cref="OrbManager"/> calls <see cref="Begin"/> when the orb is added and
    /// <see cref="OnArrival"/> once <see cref="duration"/> seconds have passed.
    /// </summary>
    public class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;

        // Set by OrbManager when the orb is added.
        internal float arrivalTime;

        protected float distanceToTarget
        {
            get
            {
                if (!target) return 0f;
                return Vector3.Distance(target.transform.position, origin);
            }
        }

        public virtual void Begin()
        {
        }

        public virtual void OnArrival()
        {
        }
    }
}
