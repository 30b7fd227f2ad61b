// Stand-in for UnityEngine.Texture (Unity is not available here).
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int widthValue;
        internal int heightValue;
        internal Color32[] pixels = new Color32[0];

        public virtual int width => widthValue;

        public virtual int height => heightValue;

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Resize(int w, int h)
        {
            widthValue = System.Math.Max(0, w);
            heightValue = System.Math.Max(0, h);
            pixels = new Color32[widthValue * heightValue];
        }

        /// <summary>
        /// Coordinates clamp to the edge whatever wrapMode is, so (-3, 0) reads (0, 0), and an
        /// empty texture gives default.
        /// </summary>
        internal Color32 PixelAt(int x, int y)
        {
            if (widthValue == 0 || heightValue == 0) return default;
            x = Mathf.Clamp(x, 0, widthValue - 1);
            y = Mathf.Clamp(y, 0, heightValue - 1);
            return pixels[y * widthValue + x];
        }

        internal override void AfterClone()
        {
            pixels = (Color32[])pixels.Clone();
        }

        internal override bool ReadBundleProperties(BundleEntry entry)
        {
            Resize(entry.GetInt("width", 0), entry.GetInt("height", 0));
            return true;
        }
    }
}
