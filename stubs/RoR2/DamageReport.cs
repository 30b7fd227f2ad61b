// Stand-in for the game's RoR2.DamageReport (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>What a hit did once it was applied.</summary>
    public class DamageReport
    {
        public readonly DamageInfo damageInfo;
        public readonly HealthComponent victim;
        public readonly CharacterBody victimBody;
        public readonly GameObject attacker;
        public readonly CharacterBody attackerBody;
        public readonly float damageDealt;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            victimBody = victim ? victim.body : null;
            attacker = damageInfo != null ? damageInfo.attacker : null;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
        }
    }
}
