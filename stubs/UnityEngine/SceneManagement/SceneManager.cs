// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity is not available here).
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static Scene activeScene = new Scene(string.Empty, 0);
        private static int nextHandle;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // Replaces the active scene: objects not kept with DontDestroyOnLoad are destroyed, then the event is raised.
        internal static void Load(string name)
        {
            foreach (var go in Object.LiveOfType<GameObject>().ToList())
                if (!go.isDestroyed && go.transform.parent == null && !go.keepOnLoad) go.DestroyNow();
            var previous = activeScene;
            activeScene = new Scene(name, ++nextHandle);
            activeSceneChanged?.Invoke(previous, activeScene);
        }
    }
}
