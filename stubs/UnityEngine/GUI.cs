// Stand-in for UnityEngine.GUI (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        // Labels drawn during the current frame's OnGUI, with their colour; cleared each frame.
        internal static readonly List<(Rect rect, string text, Color color)> labels = new List<(Rect, string, Color)>();

        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) => labels.Add((position, text, color));
    }
}
