// Stand-in for UnityEngine.Playables.DirectorUpdateMode (Unity is not available here).
namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        GameTime = 1,
        Manual = 3
    }
}
