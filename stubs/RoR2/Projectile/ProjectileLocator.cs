// Stand-in for the game's RoR2.Projectile.ProjectileLocator (the game is not available here).
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>
    /// Finds a live, initialized projectile fired by a given owner, by prefab name (an
    /// instantiated copy's "(Clone)" suffix is ignored).
    /// </summary>
    public static class ProjectileLocator
    {
        private const string CloneSuffix = "(Clone)";

        public static GameObject FindProjectileInstance(GameObject owner, string name)
        {
            if (!owner || string.IsNullOrEmpty(name)) return null;
            foreach (ProjectileController controller in ProjectileController.initializedInstances)
            {
                if (!controller || controller.owner != owner) continue;
                string instanceName = controller.gameObject.name;
                if (instanceName.EndsWith(CloneSuffix)) instanceName = instanceName.Substring(0, instanceName.Length - CloneSuffix.Length);
                if (instanceName == name) return controller.gameObject;
            }
            return null;
        }
    }
}
