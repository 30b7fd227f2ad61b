// Stand-in for the game's RoR2.InputBankTest (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>The inputs a body acts on: aim, movement and the button states.</summary>
    public class InputBankTest : MonoBehaviour
    {
        /// <summary>One button: whether it is held, pressed or released this step, and claimed.</summary>
        public struct ButtonState
        {
            public bool down;
            public bool hasPressBeenClaimed;
            public float lastPressedTimeStamp;
            private bool wasDown;

            public bool justPressed
            {
                get { return down && !wasDown; }
            }

            /// <summary>Takes this step's state; a claim lasts until the button is let go.</summary>
            public void PushState(bool newState)
            {
                if (!newState) hasPressBeenClaimed = false;
                if (newState && !down) lastPressedTimeStamp = Time.fixedTime;
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;
        public ButtonState rawSprintInput;

        private Vector3 aim = Vector3.forward;

        public Vector3 moveVector { get; set; }

        public Vector3 aimDirection
        {
            get { return aim; }
            set { aim = value.sqrMagnitude > 0f ? value.normalized : aim; }
        }
    }
}
