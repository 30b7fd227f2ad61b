// Stand-in for UnityEngine.Texture2D (Unity is not available here).
namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// textureFormat and mipChain are ignored in this stub, unlike in Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        // Used when a bundle creates the texture.
        private Texture2D()
        {
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) return;
            System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length));
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        // Copies a rectangle of the active RenderTexture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var from = RenderTexture.active;
            if (from == null) return;
            int w = (int)source.width, h = (int)source.height, sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < h; y++)
            {
                int ty = destY + y;
                if (ty < 0 || ty >= heightValue) continue;
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x;
                    if (tx < 0 || tx >= widthValue) continue;
                    pixels[ty * widthValue + tx] = from.PixelAt(sx + x, sy + y);
                }
            }
        }

        /// <summary>
        /// This stub does nothing here, while Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }
}
