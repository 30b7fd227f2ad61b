// Stand-in for the game's RoR2.HullClassification (the game is not available here).
namespace RoR2
{
    public enum HullClassification
    {
        Human,
    }
}
