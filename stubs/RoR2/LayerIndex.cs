// Stand-in for the game's RoR2.LayerIndex (the game is not available here).
using UnityEngine;

namespace RoR2
{
    /// <summary>The physics layers the game puts its objects on.</summary>
    public struct LayerIndex
    {
        /// <summary>Layer of the hurt boxes of characters.</summary>
        public static readonly LayerIndex entityPrecise = new LayerIndex(13);

        /// <summary>Layer of the collision capsules of character bodies.</summary>
        private static readonly LayerIndex fakeActor = new LayerIndex(14);

        private readonly int intVal;

        private LayerIndex(int intVal)
        {
            this.intVal = intVal;
        }

        public LayerMask mask
        {
            get { return 1 << intVal; }
        }

        public static class CommonMasks
        {
            /// <summary>Everything a character body collides with as a body.</summary>
            public static readonly LayerMask characterBodies = fakeActor.mask;
        }
    }
}
