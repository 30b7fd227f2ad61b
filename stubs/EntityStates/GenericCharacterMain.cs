// Stand-in for the game's EntityStates.GenericCharacterMain (the game is not available here).
using RoR2;

namespace EntityStates
{
    /// <summary>
    /// The body's main state. On the authority it gathers input each fixed step and activates
    /// the skill of every pressed button.
    /// </summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            GatherInputs();
            PerformInputs();
        }

        /// <summary>Reads the input bank before the skills are handled.</summary>
        protected virtual void GatherInputs()
        {
        }

        /// <summary>Hands each skill slot its button.</summary>
        protected virtual void PerformInputs()
        {
            InputBankTest bank = inputBank;
            SkillLocator skills = outer.commonComponents.skillLocator;
            if (!bank || !skills) return;
            HandleSkill(skills.primary, ref bank.skill1);
            HandleSkill(skills.utility, ref bank.skill3);
            HandleSkill(skills.special, ref bank.skill4);
        }

        /// <summary>
        /// Activates the skill while its button is down and the press is not yet claimed; a
        /// successful activation claims the press.
        /// </summary>
        protected void HandleSkill(GenericSkill skillSlot, ref InputBankTest.ButtonState buttonState)
        {
            if (!skillSlot || !buttonState.down || buttonState.hasPressBeenClaimed) return;
            if (skillSlot.ExecuteIfReady()) buttonState.hasPressBeenClaimed = true;
        }
    }
}
