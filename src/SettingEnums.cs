/*
 * Plain enumerations of named choices. Each starts at 0, so CastingCue's explicit JavelinRing = 0
 * changes nothing, and RootEmergence061 and Wisps060 follow as 1 and 2.
 */
namespace AcolyteAnimationTest
{
    public enum UtilityKind { Sprint, Jump }

    public enum UtilityCancel { None, Sacrifice, JumpStrike, SprintStrike, Utility, Primary }

    public enum CastingCue { JavelinRing = 0, RootEmergence061, Wisps060 }

    public enum SlashPresentation { LargestVerified071, CollisionAligned0723 }

    public enum SlashSizingPreset { Tunable0725, HistoricalMaximum071 }

    public enum WindupSound { HarvesterPrimary, Sacrifice, Off }

    public enum SwipeSound { AcolytePrimary, AcridAirSlash, Off }
}
