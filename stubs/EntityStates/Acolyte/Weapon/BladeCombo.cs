// Stand-in for the game's EntityStates.Acolyte.Weapon.BladeCombo (the game is not available here).
namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// The primary skill's swing.
    /// </summary>
    public class BladeCombo : BaseBladeCombo
    {
    }
}
