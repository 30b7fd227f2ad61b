// Stand-in for the game's EntityStates.Acolyte.BladeSling (the game is not available here).
namespace EntityStates.Acolyte
{
    /// <summary>
    /// The Blade Sling utility: a short throwing state that then returns to main.
    /// </summary>
    public class BladeSling : BaseState
    {
        public float baseDuration = 0.4f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= baseDuration / attackSpeedStat) outer.SetNextStateToMain();
        }
    }
}
