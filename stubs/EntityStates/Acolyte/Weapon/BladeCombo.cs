// Stand-in for the game's EntityStates.Acolyte.Weapon.BladeCombo (the game is not available here).
namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// The primary skill's swing. Started in the air it becomes the jumping Quickstrike
    /// (BladeJumpStrike), started while sprinting the sprinting one (BladeSprintStrike).
    /// </summary>
    public class BladeCombo : BaseBladeCombo
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (!isAuthority) return;
            // Made as the catalog makes states, with their configured fields.
            if (characterMotor && !characterMotor.isGrounded) outer.SetNextState(RoR2.EntityStateCatalog.InstantiateState(typeof(BladeJumpStrike)));
            else if (characterBody && characterBody.isSprinting) outer.SetNextState(RoR2.EntityStateCatalog.InstantiateState(typeof(BladeSprintStrike)));
        }
    }
}
