// Stand-in for the game's EntityStates.Acolyte.ThrowJavelin (the game is not available here).
namespace EntityStates.Acolyte
{
    /// <summary>
    /// The javelin utility: thrown like the Blade Sling, farther and faster, and followed by the
    /// body's JavelinDash to it.
    /// </summary>
    public class ThrowJavelin : BladeSling
    {
        public ThrowJavelin() : base(new JavelinDash(), 0.5f, 80f, 25f)
        {
        }
    }
}
