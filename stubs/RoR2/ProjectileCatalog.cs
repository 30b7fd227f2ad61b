// Stand-in for the game's RoR2.ProjectileCatalog (the game is not available here).
using System.Collections.Generic;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    /// <summary>Every projectile prefab, by index.</summary>
    public static class ProjectileCatalog
    {
        private static readonly List<GameObject> projectilePrefabs = new List<GameObject>();

        public static int projectilePrefabCount
        {
            get { return projectilePrefabs.Count; }
        }

        /// <summary>Replaces the catalog; each prefab's ProjectileController takes its index.</summary>
        public static void SetProjectilePrefabs(GameObject[] newProjectilePrefabs)
        {
            projectilePrefabs.Clear();
            if (newProjectilePrefabs == null) return;
            foreach (GameObject prefab in newProjectilePrefabs)
            {
                if (!prefab) continue;
                ProjectileController controller = prefab.GetComponent<ProjectileController>();
                if (controller) controller.catalogIndex = projectilePrefabs.Count;
                projectilePrefabs.Add(prefab);
            }
        }

        public static GameObject GetProjectilePrefab(int projectileIndex)
        {
            return projectileIndex >= 0 && projectileIndex < projectilePrefabs.Count ? projectilePrefabs[projectileIndex] : null;
        }

        public static int GetProjectileIndex(GameObject projectileObject)
        {
            return projectileObject ? projectilePrefabs.IndexOf(projectileObject) : -1;
        }
    }
}
