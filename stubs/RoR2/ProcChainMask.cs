// Stand-in for the game's RoR2.ProcChainMask and RoR2.ProcType (the game is not available here).
namespace RoR2
{
    public enum ProcType
    {
        HealPack,
        Backlash,
    }

    public struct ProcChainMask
    {
        private ulong mask;

        public void AddProc(ProcType procType)
        {
            mask |= 1ul << (int)procType;
        }

        public bool HasProc(ProcType procType)
        {
            return (mask & (1ul << (int)procType)) != 0ul;
        }
    }
}
