// Stand-in for the game's HG namespace (the game is not available here).
// src/ imports this namespace but names none of its types; this internal type only makes the
// namespace exist.
namespace HG
{
    internal static class NamespaceAnchor
    {
    }
}
