// Stand-in for UnityEngine.Animator (Unity is not available here).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // Keeps the state machine plainly: per layer the current state and its time, an optional
    // cross-fade target, and the layer weight. Nothing is skinned or posed.
    public class Animator : Behaviour
    {
        private sealed class LayerState
        {
            public int current;
            public float currentTime;
            public int next;
            public float nextTime;
            public float transitionDuration;
            public float transitionElapsed;
            public float weight;
        }

        private RuntimeAnimatorController controller;
        private List<LayerState> layerStates = new List<LayerState>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                ResetLayers();
            }
        }

        public Avatar avatar { get; set; }

        public float speed { get; set; } = 1f;

        /// <summary>
        /// Stored only in this stub; Unity moves the object by the clip's root motion when this is
        /// true.
        /// </summary>
        public bool applyRootMotion { get; set; }

        /// <summary>
        /// Kept but never read in this stub, so no clip event is sent; Unity calls the events'
        /// functions when this is true.
        /// </summary>
        public bool fireEvents { get; set; } = true;

        /// <summary>
        /// Stored only here; Unity skips or reduces the updates of culled animators according to
        /// this mode.
        /// </summary>
        public AnimatorCullingMode cullingMode { get; set; }

        public int layerCount => controller ? controller.layers.Count : 0;

        public string GetLayerName(int layerIndex) =>
            controller && layerIndex >= 0 && layerIndex < controller.layers.Count ? controller.layers[layerIndex].name : null;

        public float GetLayerWeight(int layerIndex) => Layer(layerIndex)?.weight ?? 0f;

        public bool HasState(int layerIndex, int stateID) =>
            controller && controller.TryGetStateLength(layerIndex, stateID, out _);

        public bool IsInTransition(int layerIndex) => (Layer(layerIndex)?.next ?? 0) != 0;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var l = Layer(layerIndex);
            return l == null ? default : new AnimatorStateInfo(l.current, Normalized(layerIndex, l.current, l.currentTime));
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            var l = Layer(layerIndex);
            return l == null || l.next == 0 ? default : new AnimatorStateInfo(l.next, Normalized(layerIndex, l.next, l.nextTime));
        }

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer)
        {
            var l = Layer(layer);
            // An unknown state returns silently in this stub; Unity also leaves the layer as it
            // is, but logs a warning.
            if (l == null || !HasState(layer, stateHashName)) return;
            if (fixedTransitionDuration <= 0f)
            {
                l.current = stateHashName;
                l.currentTime = 0f;
                l.next = 0;
                return;
            }
            l.next = stateHashName;
            l.nextTime = 0f;
            l.transitionDuration = fixedTransitionDuration;
            l.transitionElapsed = 0f;
        }

        // Advances every layer by deltaTime scaled by speed.
        public void Update(float deltaTime)
        {
            if (!controller) return;
            float dt = deltaTime * speed;
            foreach (var l in layerStates)
            {
                l.currentTime += dt;
                if (l.next == 0) continue;
                l.nextTime += dt;
                l.transitionElapsed += dt;
                if (l.transitionElapsed >= l.transitionDuration)
                {
                    l.current = l.next;
                    l.currentTime = l.nextTime;
                    l.next = 0;
                }
            }
        }

        // CRC-32 of the UTF-8 name, as Unity hashes state names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        private LayerState Layer(int index) => index >= 0 && index < layerStates.Count ? layerStates[index] : null;

        private float Normalized(int layer, int hash, float time)
        {
            controller.TryGetStateLength(layer, hash, out float length);
            return length > 0f ? time / length : 0f;
        }

        private void ResetLayers()
        {
            layerStates = new List<LayerState>();
            if (!controller) return;
            foreach (var layer in controller.layers)
                layerStates.Add(new LayerState
                {
                    current = layer.states.Count > 0 ? layer.states[0].hash : 0,
                    weight = layer.defaultWeight
                });
        }

        internal override void AfterClone()
        {
            ResetLayers();
        }

        // Called by the engine loop once per frame for active animators.
        internal static void TickAll(float deltaTime)
        {
            foreach (var animator in LiveOfType<Animator>())
                if (animator.isActiveAndEnabled) animator.Update(deltaTime);
        }
    }
}
