// Stand-in for UnityEngine.SceneManagement.Scene (Unity is not available here).
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        public string name { get; }

        public int handle { get; }
    }
}
