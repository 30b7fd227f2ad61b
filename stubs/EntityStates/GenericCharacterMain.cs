// Stand-in for the game's EntityStates.GenericCharacterMain (the game is not available here).
using RoR2;
using UnityEngine;

namespace EntityStates
{
    /// <summary>
    /// The body's main state. On the authority it gathers input each fixed step, jumps from the
    /// ground on a jump press, starts sprinting on the sprint button and activates the skill of
    /// every pressed button.
    /// </summary>
    public class GenericCharacterMain : BaseState
    {
        /// <summary>Upward speed of a jump.</summary>
        private const float JumpSpeed = 15f;

        private bool jumpInputReceived;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            GatherInputs();
            ProcessJump();
            PerformInputs();
        }

        /// <summary>Reads the input bank before the skills are handled: an unclaimed jump press.</summary>
        protected virtual void GatherInputs()
        {
            InputBankTest bank = inputBank;
            jumpInputReceived = bank && bank.jump.justPressed && !bank.jump.hasPressBeenClaimed;
        }

        /// <summary>A received jump press leaves the ground (terrain or a character) upward.</summary>
        private void ProcessJump()
        {
            CharacterMotor motor = characterMotor;
            if (!jumpInputReceived || !motor || !motor.isGrounded) return;
            jumpInputReceived = false;
            inputBank.jump.hasPressBeenClaimed = true;
            if (motor.Motor) motor.Motor.ForceUnground(0.1f);
            Vector3 velocity = motor.velocity;
            velocity.y = JumpSpeed;
            motor.velocity = velocity;
        }

        /// <summary>Hands each skill slot its button.</summary>
        protected virtual void PerformInputs()
        {
            InputBankTest bank = inputBank;
            SkillLocator skills = outer.commonComponents.skillLocator;
            if (!bank || !skills) return;
            if (bank.sprint.down && characterBody) characterBody.isSprinting = true;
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
