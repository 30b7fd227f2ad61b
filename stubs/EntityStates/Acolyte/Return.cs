// Stand-in for the game's EntityStates.Acolyte.Return (the game is not available here).
namespace EntityStates.Acolyte
{
    /// <summary>
    /// Leaving the Harvester form: a short state that then returns to main.
    /// </summary>
    public class Return : BaseState
    {
        public float duration = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }
    }
}
