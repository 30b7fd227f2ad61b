// Stand-in for the game's EntityStates.Acolyte.BladeSling (the game is not available here).
using RoR2;

namespace EntityStates.Acolyte
{
    /// <summary>
    /// The Blade Sling utility: on entry the authority throws the blade along the aim; when the
    /// throw is over the body's "Body" machine dashes to it (BladeDash) and this state returns
    /// to main.
    /// </summary>
    public class BladeSling : BaseState
    {
        public float baseDuration = 0.4f;
        private const float ThrowSpeed = 60f;
        private const float ThrowRange = 20f;
        private const float WeaponLifetime = 4f;

        private readonly BladeDash dash = new BladeDash();

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority && inputBank)
                ThrownWeapon.Throw(dash.targetProjectileFindableName, characterBody, inputBank.aimDirection, ThrowSpeed, ThrowRange, WeaponLifetime);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || fixedAge < baseDuration / attackSpeedStat) return;
            EntityStateMachine body = EntityStateMachine.FindByCustomName(outer.gameObject, "Body");
            if (body) body.SetInterruptState(dash, InterruptPriority.Skill);
            outer.SetNextStateToMain();
        }
    }
}
