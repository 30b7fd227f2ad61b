using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest {
// Visual-only copy of the native model that shows the clip while the native renderers are hidden.
// Dispose puts back the native renderers and item displays and destroys the copy.
public sealed class VisualReplica : IDisposable {
    readonly Animator native;
    readonly Action<string> log;
    readonly Dictionary<Transform, Transform> rig = new Dictionary<Transform, Transform>();
    readonly List<Bone> bones = new List<Bone>();
    readonly List<Shown> renderers = new List<Shown>();
    ReplicaItemDisplays items;
    bool held, disposed;
    public Animator Animator { get; }
    public Transform Root { get; }
    public VisualReplica(Animator native, Action<string> log) {
        if (!native) throw new ArgumentNullException(nameof(native));
        this.native = native; this.log = log;
        // The copy is made under an inactive holder, so none of its cloned scripts wakes before it
        // is stripped.
        var holder = new GameObject("AcolyteVisualReplica");
        holder.SetActive(false);
        try {
            Root = UnityEngine.Object.Instantiate(native.gameObject, holder.transform).transform;
            Animator = Root.GetComponent<UnityEngine.Animator>();
            if (!Animator) throw new InvalidOperationException("Replica Animator missing");
            Map(native.transform, Root);
            // Cloned item displays are dropped: the native ones follow the copy's bones instead.
            foreach (var d in Root.GetComponentsInChildren<ItemDisplay>(true)) if (d) UnityEngine.Object.DestroyImmediate(d.gameObject);
            // Scripts, constraints, lights and colliders (hurt boxes) are stripped, last first so a
            // component goes before the one it requires. Transforms, Animators and renderers stay.
            var parts = Root.GetComponentsInChildren<Component>(true);
            for (int i = parts.Length - 1; i >= 0; i--)
                if (parts[i] && (parts[i] is Collider || (parts[i] is Behaviour && !(parts[i] is UnityEngine.Animator)))) UnityEngine.Object.DestroyImmediate(parts[i]);
            // Effect renderers (particles, trails, lines) are shown by the native model only.
            foreach (var r in Root.GetComponentsInChildren<Renderer>(true)) if (!(r is SkinnedMeshRenderer) && !(r is MeshRenderer)) r.enabled = false;
            // The copy never drives itself: PreviewSession alone poses it, without root motion or
            // animation events.
            Animator.speed = 0f; Animator.applyRootMotion = false; Animator.fireEvents = false;
            Root.SetParent(null, false);
            // Only native body renderers with a copy are hidden; item display renderers stay, since
            // their roots follow the copy.
            foreach (var r in native.GetComponentsInChildren<Renderer>(true)) {
                if ((!(r is SkinnedMeshRenderer) && !(r is MeshRenderer)) || !rig.TryGetValue(r.transform, out var t)) continue;
                var copy = t.GetComponent<Renderer>();
                if (!copy) continue;
                renderers.Add(new Shown { native = r, copy = copy, enabled = r.enabled });
                r.enabled = false;
            }
            items = new ReplicaItemDisplays(native.transform, Root, rig, log);
            SynchronizeAppearance();
            log?.Invoke("VISUAL_REPLICA bones=" + bones.Count + " hiddenRenderers=" + renderers.Count +
                " controller=" + (Animator.runtimeAnimatorController ? Animator.runtimeAnimatorController.name : "<none>"));
        }
        catch { Dispose(); throw; }
        finally { UnityEngine.Object.Destroy(holder); }
    }
    /// <summary>
    /// Pairs each native transform with its copy by relative path (same child index and name).
    /// Item display roots are left out, and the model root is paired but never blended. The
    /// native pose now is the final Quickstrike pose that the entry blend starts from.
    /// </summary>
    void Map(Transform n, Transform c) {
        rig[n] = c;
        if (n != native.transform) bones.Add(new Bone { native = n, copy = c, entry = Pose.Of(n) });
        for (int i = 0; i < n.childCount && i < c.childCount; i++) {
            var child = n.GetChild(i);
            if (child.name == c.GetChild(i).name && !child.GetComponent<ItemDisplay>()) Map(child, c.GetChild(i));
        }
    }
    public void SynchronizeAppearance() {
        if (disposed || !native || !Root) return;
        var t = native.transform;
        Root.SetPositionAndRotation(t.position, t.rotation);
        Root.localScale = t.lossyScale;
        foreach (var r in renderers) {
            if (!r.native || !r.copy) continue;
            // A native renderer switched back on is hidden again; Dispose restores the state
            // recorded at construction. Materials (overlays, cloak) and shadows follow the native.
            r.native.enabled = false;
            r.copy.sharedMaterials = r.native.sharedMaterials;
            r.copy.shadowCastingMode = r.native.shadowCastingMode;
        }
    }
    /// <summary>
    /// Shows the pose PreviewSession just evaluated onto the copy at weight: 0 is the native look,
    /// 1 the clip. The evaluated pose is read before it is overwritten. While entering, the start
    /// is the native pose captured at construction; afterwards it is the live native pose.
    /// </summary>
    public void Blend(float weight, bool entering) {
        if (disposed) return;
        weight = ClawVfx.Bound(weight, 0f, 0f, 1f);
        foreach (var b in bones)
            if (b.native && b.copy) Pose.Mix(entering ? b.entry : Pose.Of(b.native), Pose.Of(b.copy), weight).To(b.copy);
    }
    // Holds the pose shown at the interruption, so the fade starts from it.
    public void CaptureInterruption() {
        if (disposed) return;
        foreach (var b in bones) if (b.copy) b.held = Pose.Of(b.copy);
        held = true;
    }
    // Weight 1 shows the held pose, 0 the live native pose.
    public void BlendInterruption(float weight) {
        if (disposed) return;
        if (!held) CaptureInterruption();
        weight = ClawVfx.Bound(weight, 0f, 0f, 1f);
        foreach (var b in bones)
            if (b.native && b.copy) Pose.Mix(Pose.Of(b.native), b.held, weight).To(b.copy);
    }
    public void SynchronizeItemDisplays() {
        if (disposed || items == null) return;
        // A failing follow is dropped and its displays restored; the replica keeps playing.
        try { items.Tick(); }
        catch (Exception e) { items.Dispose(); items = null; log?.Invoke("ITEM_DISPLAY_FOLLOW stopped: " + e.Message); }
    }
    public void Dispose() {
        if (disposed) return; disposed = true;
        // Renderers come back and the copy goes even if restoring the item displays throws. The
        // copy is deactivated at once, because Destroy waits for the end of the frame.
        try { items?.Dispose(); }
        finally {
            foreach (var r in renderers) if (r.native) r.native.enabled = r.enabled;
            if (Root) { Root.gameObject.SetActive(false); UnityEngine.Object.Destroy(Root.gameObject); }
            log?.Invoke("VISUAL_REPLICA restored renderers=" + renderers.Count);
        }
    }
    struct Pose {
        public Vector3 p, s; public Quaternion q;
        public static Pose Of(Transform t) => new Pose { p = t.localPosition, q = t.localRotation, s = t.localScale };
        // Weight 0 gives a, 1 gives b.
        public static Pose Mix(Pose a, Pose b, float w) => new Pose { p = Vector3.Lerp(a.p, b.p, w), q = Quaternion.Lerp(a.q, b.q, w), s = Vector3.Lerp(a.s, b.s, w) };
        public void To(Transform t) { t.localPosition = p; t.localRotation = q; t.localScale = s; }
    }
    sealed class Bone { public Transform native, copy; public Pose entry, held; }
    sealed class Shown { public Renderer native, copy; public bool enabled; }
}
}
