// Stand-in for UnityEngine.Sprite (Unity is not available here).
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
