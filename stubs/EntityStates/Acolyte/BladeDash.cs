// Stand-in for the game's EntityStates.Acolyte.BladeDash (the game is not available here).
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace EntityStates.Acolyte
{
    /// <summary>
    /// Dashes the body to its thrown weapon, found by name among its projectiles, and ends on
    /// arrival (catching the weapon), when the weapon is gone, or after maxDuration.
    /// </summary>
    public class BladeDash : BaseState
    {
        /// <summary>Distance to the weapon that counts as arrived.</summary>
        public static float minDistance = 2f;

        /// <summary>The findable name of the projectile to dash to.</summary>
        public string targetProjectileFindableName = "AcolyteBlade";

        /// <summary>Looping effect shown during the dash; none in the stand-in.</summary>
        public GameObject dashLoopingVFX;

        public float dashSpeedCoefficient = 5f;
        public float maxDuration = 2f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            CharacterBody body = characterBody;
            GameObject target = body && !string.IsNullOrEmpty(targetProjectileFindableName)
                ? ProjectileLocator.FindProjectileInstance(body.gameObject, targetProjectileFindableName)
                : null;
            if (!target || fixedAge >= maxDuration)
            {
                outer.SetNextStateToMain();
                return;
            }
            Vector3 toTarget = target.transform.position - body.transform.position;
            if (toTarget.magnitude <= minDistance)
            {
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                Object.Destroy(target);
                outer.SetNextStateToMain();
                return;
            }
            if (characterMotor) characterMotor.velocity = toTarget.normalized * (moveSpeedStat * dashSpeedCoefficient);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// The javelin variant of the dash: travels to the thrown javelin.
    /// </summary>
    public class JavelinDash : BladeDash
    {
        public JavelinDash()
        {
            targetProjectileFindableName = "AcolyteJavelin";
        }
    }
}
