// Stand-in for Unity's player loop, driven by the host program (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> pendingStarts = new List<MonoBehaviour>();
        private static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();
        private static double fixedAccumulator;

        internal static void QueueStart(MonoBehaviour behaviour) => pendingStarts.Add(behaviour);

        private static int OrderOf(Type type)
        {
            if (!executionOrders.TryGetValue(type, out int order))
            {
                var attribute = type.GetCustomAttribute<DefaultExecutionOrder>(true);
                order = attribute != null ? attribute.order : 0;
                executionOrders[type] = order;
            }
            return order;
        }

        // Live, active and enabled behaviours in execution order, then creation order.
        private static List<MonoBehaviour> Behaviours()
        {
            return Object.LiveOfType<MonoBehaviour>()
                .Select((b, index) => (b, index))
                .OrderBy(p => OrderOf(p.b.GetType()))
                .ThenBy(p => p.index)
                .Select(p => p.b)
                .ToList();
        }

        private static void RunStarts()
        {
            while (true)
            {
                var ready = pendingStarts.Where(b => b.isDestroyed || b.isActiveAndEnabled).ToList();
                if (ready.Count == 0) return;
                foreach (var b in ready) pendingStarts.Remove(b);
                foreach (var b in ready.OrderBy(b => OrderOf(b.GetType())))
                {
                    if (b.isDestroyed || b.started) continue;
                    b.started = true;
                    b.startQueued = false;
                    Messages.Send(b, "Start");
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (var b in Behaviours())
            {
                if (!b.started || !b.isActiveAndEnabled) continue;
                if (!Messages.Has(b, message)) continue;
                Messages.Send(b, message);
            }
        }

        /// <summary>
        /// Runs one frame: pending Start calls, Update, animators and playable graphs, as many
        /// FixedUpdate steps as have accumulated (Time.fixedDeltaTime each), LateUpdate, OnGUI,
        /// playing particle systems, the deferred destroys that are due, what is drawn (see
        /// RenderRecord), then advances Time.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            // Messages from another process (in step with it, see NetworkTransport).
            Networking.NetworkTransport.BeginFrame();
            float scaled = deltaTime * Time.timeScale;

            GUI.labels.Clear();
            RunStarts();
            Broadcast("Update");
            Animator.TickAll(scaled);
            Playables.PlayableGraph.TickAll(scaled);

            fixedAccumulator += scaled;
            float step = Time.fixedDeltaTime;
            while (step > 0f && fixedAccumulator >= step - 1e-7)
            {
                fixedAccumulator -= step;
                Time.fixedTimeValue += step;
                Time.inFixedStep = true;
                try
                {
                    RunStarts();
                    Broadcast("FixedUpdate");
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }

            Broadcast("LateUpdate");
            Broadcast("OnGUI");
            ParticleSystem.TickAll(scaled);
            Object.ProcessPendingDestroys();
            RenderRecord.Capture();

            Time.timeValue += scaled;
            Time.unscaledTimeValue += deltaTime;
            Time.frameCount++;
            Networking.NetworkTransport.EndFrame();
        }

        /// <summary>Destroys every remaining GameObject (OnDisable, OnDestroy), roots first.</summary>
        public static void Shutdown()
        {
            foreach (var go in Object.LiveOfType<GameObject>().ToList())
                if (!go.isDestroyed && go.transform.parent == null) go.DestroyNow();
            foreach (var go in Object.LiveOfType<GameObject>().ToList())
                if (!go.isDestroyed) go.DestroyNow();
            pendingStarts.Clear();
        }

        /// <summary>Loads a scene: destroys the objects not kept with DontDestroyOnLoad and raises the scene events.</summary>
        public static void LoadScene(string name)
        {
            SceneManagement.SceneManager.Load(name);
        }
    }
}
