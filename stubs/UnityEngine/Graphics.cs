// Stand-in for UnityEngine.Graphics (Unity is not available here).
namespace UnityEngine
{
    public static class Graphics
    {
        // Copies source into dest, scaling with nearest sampling.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null) return;
            int w = dest.width, h = dest.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int sx = source.width == 0 ? 0 : x * source.width / w;
                    int sy = source.height == 0 ? 0 : y * source.height / h;
                    dest.pixels[y * w + x] = source.PixelAt(sx, sy);
                }
        }
    }
}
