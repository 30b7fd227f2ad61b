// Stand-in for UnityEngine.Light (Unity is not available here).
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public float range { get; set; } = 10f;

        public float intensity { get; set; } = 1f;

        public LightShadows shadows { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public enum LightType
    {
        Point = 2
    }

    public enum LightShadows
    {
        None = 0
    }
}
