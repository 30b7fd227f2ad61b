/*
 * Plays the dash's sounds and effects, keyed to the animation's source time. The constructor plays
 * the startup sound. Each Tick receives the source time and whether the body is dashing. It shows
 * the startup flash once near the dash-start frame, and starts the dash sound, intro effect and
 * travel loop once dashing begins. It ends the loop when dashing stops. Every asset step goes
 * through Safe, so one missing asset only writes a log line, and Dispose ends the loop once.
 */
using System;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public sealed class DashPresentation : IDisposable
    {
        private readonly CharacterBody body;
        private readonly DashAssets assets;
        private readonly Vector3 direction;
        private readonly Action<string> log;
        private GameObject loop;
        private EffectManagerHelper loopHelper;
        private bool startupShown;
        private bool dashShown;
        private bool disposed;

        public DashPresentation(CharacterBody body, DashAssets assets, Vector3 direction, Action<string> log)
        {
            this.body = body;
            this.assets = assets;
            this.direction = direction;
            this.log = log;
            Safe(delegate { Util.PlaySound(DashAssets.StartupSound, body.gameObject); }, "startup sound");
        }

        /// <summary>
        /// Returns null with index -1 when the model, its ChildLocator or the named child is
        /// missing. Callers use that index to decide whether to attach effects to the child.
        /// </summary>
        private Transform Child(string name, out int index)
        {
            index = -1;
            var model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            if (locator == null) return null;
            index = locator.FindChildIndex(name);
            return index >= 0 ? locator.FindChild(index) : null;
        }

        /// <summary>
        /// Logs and swallows the exception, so later presentation steps in the same Tick still run.
        /// </summary>
        private void Safe(Action a, string what)
        {
            try { a(); }
            catch (Exception ex) { if (log != null) log.Invoke("DASH_PRESENTATION " + what + " unavailable: " + ex.Message); }
        }

        public void Tick(float source, bool dashing)
        {
            if (disposed || !body) return;
            // The threshold is (18 − 1) / 60 = 17/60 ≈ 0.283 s of source time, which matches the
            // frame-17 label below.
            if (!startupShown && source >= (DashTiming.DashStartFrame - 1f) / DashTiming.Fps)
            {
                startupShown = true;
                Safe(delegate
                {
                    var flash = DashAssets.Get(assets.Startup);
                    if (flash != null) EffectManager.SimpleMuzzleFlash(flash, body.gameObject, "MuzzleCenter", false);
                }, "frame-17 startup VFX");
            }
            // The dashShown flag starts the sound, intro and loop only once while dashing stays
            // true across Ticks.
            if (!dashShown && dashing)
            {
                dashShown = true;
                Safe(delegate { Util.PlaySound(DashAssets.DashSound, body.gameObject); }, "dash sound");
                int index;
                var muzzle = Child("Base", out index);
                // Falls back to the body's own transform when the model has no "Base" child.
                if (!muzzle) muzzle = body.transform;
                var rotation = Util.QuaternionSafeLookRotation(direction);
                Safe(delegate
                {
                    var intro = DashAssets.Get(assets.DashIntro);
                    if (intro == null) return;
                    var data = new EffectData { origin = muzzle.position, rotation = rotation };
                    // The effect is attached to the child transform only when the child was found.
                    if (index >= 0) data.SetChildLocatorTransformReference(body.gameObject, index);
                    EffectManager.SpawnEffect(intro, data, false);
                }, "dash intro VFX");
                Safe(delegate
                {
                    var prefab = DashAssets.Get(assets.DashLoop);
                    if (prefab == null) return;
                    // loopHelper is set only for pooled effects. EndLoop uses it to choose between
                    // returning the effect to the pool and destroying it.
                    if (EffectManager.ShouldUsePooledEffect(prefab)) { loopHelper = EffectManager.GetAndActivatePooledEffect(prefab, muzzle, true); loop = loopHelper ? loopHelper.gameObject : null; }
                    else loop = UnityEngine.Object.Instantiate(prefab, muzzle);
                    if (loop) loop.transform.rotation = rotation;
                }, "dash travel VFX");
            }
            // After the dash this runs on every Tick. After the first call both fields are null,
            // so later calls do nothing.
            if (dashShown && !dashing) EndLoop();
        }

        private void EndLoop()
        {
            if (loopHelper) EffectManager.ReturnToPoolOrDestroyInstance(loopHelper, ref loop);
            else if (loop) UnityEngine.Object.Destroy(loop);
            loopHelper = null; loop = null;
        }

        /// <summary>
        /// Safe to call repeatedly, and it blocks any later Tick from spawning effects again.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            try { EndLoop(); } catch (Exception ex) { if (log != null) log.Invoke("DASH_PRESENTATION cleanup: " + ex.Message); }
        }
    }
}
