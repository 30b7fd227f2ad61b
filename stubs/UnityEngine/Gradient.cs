// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode (Unity is not available here).
using System;

namespace UnityEngine
{
    public class Gradient
    {
        private GradientColorKey[] colorKeyData = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphaKeyData = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colorKeyData.Clone();
            set => colorKeyData = value == null ? Array.Empty<GradientColorKey>() : (GradientColorKey[])value.Clone();
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphaKeyData.Clone();
            set => alphaKeyData = value == null ? Array.Empty<GradientAlphaKey>() : (GradientAlphaKey[])value.Clone();
        }

        /// <summary>
        /// Any number of keys is taken here, unlike Unity, whose gradients hold at most 8 colour
        /// keys and 8 alpha keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public enum GradientMode
    {
        Blend = 0
    }
}
