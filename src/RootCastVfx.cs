/*
 * Builds private copies of two particle leaves from a pod model and plays them as a one-shot
 * burst. A first pass checks every leaf and throws before anything is created if the structure,
 * modules or render resources differ from what copying allows. A second pass clones each leaf
 * under a hidden root, retunes it to a single burst and gives it its own material. Tick places and
 * scales the root, advances the particles by simulation to the elapsed time, and hides and clears
 * them once 0.45 seconds have passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AcolyteAnimationTest {
// Owned, isolated copies of the pod's spawn particle leaves, sampled on demand and closed after a short window.
public sealed class RootCastVfx : IDisposable {
    public const string Prefix = "Base/mdlAcolytePod/SpawnVFX/Transform/";
    public static readonly string[] Leaves = { "Streaks", "Flames" };
    public readonly GameObject Root;
    readonly float intensity;
    readonly List<ParticleSystem> particles = new List<ParticleSystem>();
    readonly List<Material> materials = new List<Material>();
    float sampled;
    bool disposed, closed;
    public int Presentations { get; private set; }
    public RootCastVfx(GameObject pod, int layer, float intensity) {
        this.intensity = ClawVfx.Bound(intensity, 1f, 0f, 1.5f);
        foreach (var leaf in Leaves) {
            var node = pod ? pod.transform.Find(Prefix + leaf) : null;
            var system = node ? node.GetComponent<ParticleSystem>() : null;
            var renderer = node ? node.GetComponent<ParticleSystemRenderer>() : null;
            // A leaf must have no children and carry only a Transform, a ParticleSystem and its
            // renderer, so cloning it copies nothing else.
            if (!node || node.childCount != 0 || !system || !renderer ||
                node.GetComponents<Component>().Any(c => !c || (!(c is Transform) && !(c is ParticleSystem) && !(c is ParticleSystemRenderer))))
                throw new InvalidOperationException("Pod particle leaf contract changed: " + leaf);
            var shape = system.shape;
            // Rejects modules that reach other objects: sub emitters, trails, collision, triggers,
            // external forces, custom simulation space, and shapes taken from renderers.
            if (system.subEmitters.enabled || system.trails.enabled || system.collision.enabled || system.trigger.enabled || system.externalForces.enabled ||
                system.main.simulationSpace == ParticleSystemSimulationSpace.Custom || shape.meshRenderer || shape.skinnedMeshRenderer || shape.spriteRenderer)
                throw new InvalidOperationException("Unsafe pod particle dependency: " + leaf);
            var material = renderer.sharedMaterial;
            if (!material || !material.shader || !material.shader.isSupported || (renderer.renderMode == ParticleSystemRenderMode.Mesh && !renderer.mesh))
                throw new InvalidOperationException("Pod render dependency unavailable: " + leaf);
        }
        Root = new GameObject("ACS isolated root-emergence cast");
        // The root starts inactive, so the copies stay hidden until Tick activates them.
        Root.SetActive(false); Root.layer = layer;
        try {
            foreach (var leaf in Leaves) {
                var source = pod.transform.Find(Prefix + leaf);
                var copy = UnityEngine.Object.Instantiate(source.gameObject, Root.transform, false);
                copy.name = leaf; copy.layer = layer;
                copy.transform.localPosition = Vector3.zero; copy.transform.localRotation = source.localRotation; copy.transform.localScale = Vector3.one;
                var system = copy.GetComponent<ParticleSystem>();
                // Clears any particles and emission carried over from the source's running state.
                system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var lights = system.lights; lights.enabled = false;
                var main = system.main;
                main.playOnAwake = false; main.loop = false; main.stopAction = ParticleSystemStopAction.None;
                main.startDelay = 0f; main.simulationSpace = ParticleSystemSimulationSpace.Local; main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                main.cullingMode = ParticleSystemCullingMode.AlwaysSimulate; main.simulationSpeed = 1f;
                main.startLifetimeMultiplier *= leaf == "Flames" ? 0.72f : 0.8f;
                main.startSpeedMultiplier *= 0.45f;
                if (leaf == "Streaks") { var shape = system.shape; shape.radius *= 0.22f; }
                // Flames emit one particle. Streaks emit 18 × intensity rounded, with a minimum of
                // 1: intensity 1.5 gives 27, and 0.02 rounds to 0 and becomes 1.
                short count = (short)(leaf == "Flames" ? 1 : Mathf.Max(1, Mathf.RoundToInt(18f * this.intensity)));
                main.maxParticles = count;
                var emission = system.emission;
                emission.enabled = true; emission.rateOverTime = 0f; emission.rateOverDistance = 0f;
                // One burst at time zero with continuous rates at zero, capped at the same count
                // by maxParticles.
                emission.SetBursts(new[] { new ParticleSystem.Burst(0f, count) });
                var renderer = copy.GetComponent<ParticleSystemRenderer>();
                // Edits go to a copied material, which is tracked so Dispose can destroy it.
                var material = new Material(renderer.sharedMaterial) { name = "ACS owned pod " + leaf };
                materials.Add(material);
                if (material.HasProperty("_Boost")) material.SetFloat("_Boost", material.GetFloat("_Boost") * 0.6f * this.intensity);
                if (material.HasProperty("_AlphaBoost")) material.SetFloat("_AlphaBoost", material.GetFloat("_AlphaBoost") * 0.65f);
                if (leaf == "Streaks" && material.HasProperty("_TintColor")) material.SetColor("_TintColor", new Color(0.12f, 0.8f, 0.2f, 0.55f));
                renderer.sharedMaterial = material;
                // Fixed per-leaf seeds (6101, 6102) replay the same burst each time.
                system.useAutoRandomSeed = false; system.randomSeed = (uint)(6101 + particles.Count);
                // The system stays paused, so only Simulate calls from Tick advance it.
                system.Pause(false);
                particles.Add(system);
                copy.SetActive(true);
            }
        } catch { Dispose(); throw; }
    }
    public void Tick(float seconds, Vector3 anchor, Vector3 modelScale) {
        if (disposed || closed) return;
        // At 0.45 s or later the effect closes for good, and later Ticks return at once.
        if (seconds >= 0.45f) {
            closed = true; Root.SetActive(false);
            foreach (var system in particles) system.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
            return;
        }
        // With zero intensity the root is never shown.
        if (intensity <= 0f) return;
        Root.transform.SetPositionAndRotation(anchor, Quaternion.identity);
        // Scale is modelScale × 0.55√intensity: 0.55 at intensity 1, about 0.67 at 1.5.
        Root.transform.localScale = modelScale * (0.55f * Mathf.Sqrt(intensity));
        Root.SetActive(true);
        // The 0.001 floor lets a tick at time 0 still advance. Each call simulates only the gap
        // since the last sample and restarts on the first one: ticks at 0.1 and then 0.25 simulate
        // 0.1 and then 0.15. Non-increasing times are skipped.
        var time = Mathf.Max(0.001f, seconds);
        if (time <= sampled) return;
        foreach (var system in particles) { system.Simulate(time - sampled, false, sampled == 0f, false); system.Pause(false); }
        sampled = time;
        Presentations = 1;
    }
    public void Dispose() {
        if (disposed) return; disposed = true;
        if (Root) { Root.SetActive(false); UnityEngine.Object.Destroy(Root); }
        foreach (var material in materials) if (material) UnityEngine.Object.Destroy(material);
    }
}
}
