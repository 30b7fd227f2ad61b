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
        public float baseDuration;
        private const float WeaponLifetime = 4f;

        private readonly BladeDash dash;
        private readonly float throwSpeed, throwRange;

        public BladeSling() : this(new BladeDash(), 0.4f, 60f, 20f)
        {
        }

        /// <summary>A throw of another weapon, followed by its own dash.</summary>
        protected BladeSling(BladeDash dash, float baseDuration, float throwSpeed, float throwRange)
        {
            this.dash = dash;
            this.baseDuration = baseDuration;
            this.throwSpeed = throwSpeed;
            this.throwRange = throwRange;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority && inputBank)
                ThrownWeapon.Throw(dash.targetProjectileFindableName, characterBody, inputBank.aimDirection, throwSpeed, throwRange, WeaponLifetime);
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
