// Stand-in for UnityEngine.RenderTexture (Unity is not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> temporaries = new List<RenderTexture>();

        private RenderTexture(int width, int height)
        {
            Resize(width, height);
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Depth, format and read/write are ignored here; Unity uses them for the texture it hands
        /// out.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var rt = new RenderTexture(width, height);
            temporaries.Add(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            temporaries.Remove(temp);
            if (active == temp) active = null;
            DestroyImmediate(temp);
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public enum RenderTextureReadWrite
    {
        sRGB = 2
    }
}
