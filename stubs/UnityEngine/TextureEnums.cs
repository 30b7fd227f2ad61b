// Stand-in for UnityEngine.TextureFormat, TextureWrapMode and FilterMode (Unity is not available here).
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Clamp = 1
    }

    public enum FilterMode
    {
        Bilinear = 1
    }
}
