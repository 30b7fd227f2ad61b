/*
 * Runs one finisher swipe. The constructor fixes the claw geometry, its orientation and forward
 * offset from the aim, and starts aerial movement from the option values. Each Tick refreshes
 * Active from the exported timing, advances movement and samples detection, passing found
 * hurtboxes to onDetected. Draw creates a debug visualizer on demand. After Dispose, Tick and Draw
 * do nothing.
 */
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public sealed class FinisherRuntime : System.IDisposable
    {
        private readonly CharacterBody body;
        private readonly AerialMovement movement;
        private readonly ClawGeometry geometry;
        private readonly Quaternion orientation;
        private readonly Vector3 offset;
        private readonly System.Action<HurtBox> onDetected;
        private readonly Shader debugShader;
        private readonly ClawDetection detection = new ClawDetection();
        private ClawVisualizer visualizer;
        private bool visualizationFailed;
        private bool disposed;
        public readonly SwipeTiming Timing;
        public bool Active { get; private set; }
        public int Targets { get { return detection.Count; } }
        /// <summary>
        /// Recomputed from the current core position, so the swipe volume follows the body while
        /// the offset stays fixed.
        /// </summary>
        public Vector3 Origin { get { return body.corePosition + offset; } }

        public FinisherRuntime(CharacterBody body, Vector3 aim, float forward, AerialOptions options, Shader debugShader, System.Action<HurtBox> onDetected)
        {
            this.body = body;
            this.onDetected = onDetected;
            this.debugShader = debugShader;
            geometry = options.Geometry();
            orientation = ClawGeometry.Orientation(aim);
            // The aim vector is scaled by forward once here, so later aim changes do not move the
            // swipe.
            offset = aim * forward;
            Timing = SwipeTiming.ExportedFrames;
            movement = new AerialMovement(body.characterMotor, options.Gravity.Value, options.Hop.Value, options.Control.Value);
        }

        public void Tick(float playbackProgress)
        {
            if (disposed) return;
            // Both Tick and Draw recompute Active, so either can run first in a frame.
            Active = Timing.Active(playbackProgress);
            movement.Tick(playbackProgress, Timing.Start);
            detection.Sample(body, geometry, Origin, orientation, Active, onDetected);
        }

        public void Draw(bool visible, float playbackProgress, System.Action<System.Exception> failed)
        {
            if (disposed) return;
            Active = Timing.Active(playbackProgress);
            // The visualizer is created on the first visible Draw. A failure sets a flag, so
            // creation is not retried every frame.
            if (visible && visualizer == null && !visualizationFailed)
            {
                try { visualizer = new ClawVisualizer(geometry, debugShader); }
                catch (System.Exception ex) { visualizationFailed = true; failed.Invoke(ex); }
            }
            visualizer?.Draw(Origin, orientation, visible, Active);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Active = false;
            detection.Clear();
            // The finally disposes the visualizer even when movement.Dispose throws.
            try { movement.Dispose(); }
            finally
            {
                visualizer?.Dispose();
                visualizer = null;
            }
        }
    }
}
