// Stand-in for the game's RoR2.UI namespace (the game is not available here).
// src/ imports this namespace but names none of its types; this internal type only makes the
// namespace exist.
namespace RoR2.UI
{
    internal static class NamespaceAnchor
    {
    }
}
