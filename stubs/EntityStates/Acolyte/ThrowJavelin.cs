// Stand-in for the game's EntityStates.Acolyte.ThrowJavelin (the game is not available here).
namespace EntityStates.Acolyte
{
    /// <summary>
    /// The javelin utility: a short throwing state that then returns to main.
    /// </summary>
    public class ThrowJavelin : BaseState
    {
        public float baseDuration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= baseDuration / attackSpeedStat) outer.SetNextStateToMain();
        }
    }
}
