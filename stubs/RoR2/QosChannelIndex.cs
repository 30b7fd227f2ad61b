// Stand-in for the game's RoR2.QosChannelIndex (the game is not available here).
namespace RoR2
{
    /// <summary>The network channels the game sends on.</summary>
    public struct QosChannelIndex
    {
        /// <summary>The channel for cosmetic effects.</summary>
        public static readonly QosChannelIndex effects = new QosChannelIndex(1);

        public readonly int intVal;

        private QosChannelIndex(int intVal)
        {
            this.intVal = intVal;
        }
    }
}
