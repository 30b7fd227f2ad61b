// Stand-in for the game's RoR2.GlobalEventManager (the game is not available here).
using System;
using UnityEngine;

namespace RoR2
{
    /// <summary>Carries game-wide hit events.</summary>
    public class GlobalEventManager : MonoBehaviour
    {
        private static GlobalEventManager current;

        public static event Action<DamageReport> onServerDamageDealt;

        public static GlobalEventManager instance
        {
            get
            {
                if (!current) current = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
                return current;
            }
        }

        internal static void ServerDamageDealt(DamageReport damageReport)
        {
            onServerDamageDealt?.Invoke(damageReport);
        }

        /// <summary>On-hit effects of the attacker against an enemy.</summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
        }

        /// <summary>On-hit effects that apply to anything hit.</summary>
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
        }
    }
}
