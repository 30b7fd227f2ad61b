// Stand-in for the game's RoR2.Projectile.ProjectileController (the game is not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// Identity of a live projectile: who fired it and which catalogue prefab it came from.
    /// It is initialized on its first Start; from then on <see cref="ProjectileLocator"/> can
    /// find it.
    /// </summary>
    public class ProjectileController : MonoBehaviour
    {
        internal static readonly List<ProjectileController> initializedInstances = new List<ProjectileController>();

        public GameObject owner;
        public int catalogIndex = -1;

        private void Start()
        {
            DispatchOnInitialized();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DispatchOnInitialized()
        {
            if (initializedInstances.Contains(this)) return;
            initializedInstances.Add(this);
        }

        private void OnDestroy()
        {
            initializedInstances.Remove(this);
        }
    }
}
