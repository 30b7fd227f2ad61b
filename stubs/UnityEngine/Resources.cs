// Stand-in for UnityEngine.Resources (Unity is not available here).
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        // Every live object of type T: scene objects, assets and ScriptableObjects.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.LiveOfType<T>().ToArray();
    }
}
