/*
 * Makes item display objects under a native model follow mapped bones of a replica rig on each
 * tick, and puts their saved local poses back when a follow ends. Tick first ends and restores
 * attachments whose root is gone or has been reparented. It then scans displays under the native
 * model, plus those under a head node when its parent constraint binds it one-to-one to a rig
 * bone, and records each display whose parent maps into the rig. Finally it writes world position,
 * rotation and scale onto each attachment from its copy transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Animations;

namespace AcolyteAnimationTest {
// Visual-only, restorable follows for native ItemDisplay owners (mapped rig parents or verified UnionHead scope).
public sealed class ReplicaItemDisplays : IDisposable {
    readonly Transform native, replica;
    readonly Dictionary<Transform, Transform> rig;
    readonly Action<string> diagnostic;
    readonly Dictionary<Transform, Attachment> attachments = new Dictionary<Transform, Attachment>();
    bool disposed;
    public int Following => attachments.Count;
    public ReplicaItemDisplays(Transform native, Transform replica, Dictionary<Transform, Transform> rig, Action<string> diagnostic = null) {
        this.native = native; this.replica = replica; this.rig = rig; this.diagnostic = diagnostic;
    }
    /// <summary>
    /// Succeeds only when native is the child named mdlAcolyte of its parent and a sibling
    /// UnitedChildren/UnionHead has an active, full-weight ParentConstraint on all three
    /// translation and rotation axes. Exactly one source with nonzero weight must also have weight
    /// 1, zero offsets and a rig entry, and that rig entry becomes copy. A second nonzero source
    /// fails the check because sameCopy is already set.
    /// </summary>
    bool UnionHead(out Transform anchor, out Transform copy) {
        anchor = null; copy = null;
        var parent = native.parent;
        if (!parent || parent.Find("mdlAcolyte") != native) return false;
        var node = parent.Find("UnitedChildren/UnionHead");
        var c = node ? node.GetComponent<ParentConstraint>() : null;
        if (!c || !c.isActiveAndEnabled || !c.constraintActive || Mathf.Abs(c.weight - 1f) > 0.00001f ||
            c.translationAxis != (Axis.X | Axis.Y | Axis.Z) || c.rotationAxis != (Axis.X | Axis.Y | Axis.Z)) return false;
        Transform sameCopy = null;
        for (int i = 0; i < c.sourceCount; i++) {
            var s = c.GetSource(i);
            if (Mathf.Abs(s.weight) < 0.00001f) continue;
            if (sameCopy || Mathf.Abs(s.weight - 1f) > 0.00001f || !s.sourceTransform || !rig.TryGetValue(s.sourceTransform, out sameCopy) ||
                c.GetTranslationOffset(i).sqrMagnitude > 0.00000001f ||
                Quaternion.Angle(Quaternion.Euler(c.GetRotationOffset(i)), Quaternion.identity) > 0.001f) return false;
        }
        if (!sameCopy) return false;
        // Tick scales the stored local position per axis by this node's lossy scale and then
        // rotates it by the copy's rotation, so the node's axes must scale equally.
        var s0 = node.lossyScale;
        if (Mathf.Abs(s0.x - s0.y) > 0.0001f || Mathf.Abs(s0.y - s0.z) > 0.0001f) return false;
        anchor = node; copy = sameCopy; return true;
    }
    public void Tick() {
        if (disposed || !native || !replica) return;
        UnionHead(out var unionHead, out var unionCopy);
        // The ToArray snapshot lets entries be removed inside the loop. A head-scoped attachment
        // also ends when the head check fails or returns a different node.
        foreach (var e in attachments.ToArray()) {
            if (!e.Key || e.Key.parent != e.Value.parent || (e.Value.unionHead && e.Value.parent != unionHead)) { Restore(e.Value); attachments.Remove(e.Key); }
        }
        IEnumerable<ItemDisplay> nativeDisplays = native.GetComponentsInChildren<ItemDisplay>(true);
        if (unionHead) nativeDisplays = nativeDisplays.Concat(unionHead.GetComponentsInChildren<ItemDisplay>(true));
        foreach (var display in nativeDisplays) {
            var root = display.transform;
            // Skips displays already inside the replica, displays already followed, and displays
            // at scene root.
            if (root.IsChildOf(replica) || attachments.ContainsKey(root) || !root.parent) continue;
            bool scoped = unionHead && root.parent == unionHead;
            var localCopy = unionCopy;
            // Head-scoped displays use the head's copy. Any other display needs its parent in the
            // rig or it is ignored.
            if (!scoped && !rig.TryGetValue(root.parent, out localCopy)) continue;
            if (display.GetComponentsInChildren<LimbMatcher>(true).Length != 0) continue;
            var renderers = display.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // A skinned display qualifies only if its root bone and every bone lie under the
            // display itself, so moving the root moves all of its skinning. A null bone rejects
            // it.
            if (renderers.Any(s => (s.rootBone && !s.rootBone.IsChildOf(root)) || s.bones.Any(b => !b || !b.IsChildOf(root)))) continue;
            // The local pose is captured before any follow write, and Restore writes these values
            // back.
            attachments.Add(root, new Attachment { root = root, parent = root.parent, copy = localCopy,
                p = root.localPosition, q = root.localRotation, s = root.localScale, unionHead = scoped });
            diagnostic?.Invoke("ITEM_DISPLAY_FOLLOW name=" + root.name + " nativeParent=" + root.parent.name +
                " scope=" + (scoped ? "verified_UnionHead" : "mapped_ItemDisplay") +
                " selfContainedSkin=" + (renderers.Length != 0) + " nativeOwnership=true");
        }
        foreach (var a in attachments.Values) {
            if (!a.root || !a.parent || !a.copy) continue;
            // Head-scoped position is copy position + copy rotation × (parent lossy scale ⊙ p).
            // For example, p=(0,0.1,0) with parent scale 2 puts the root 0.2 along the copy's up.
            // Other attachments use the copy's own scale through TransformPoint.
            var position = a.unionHead ? a.copy.position + a.copy.rotation * Vector3.Scale(a.parent.lossyScale, a.p) : a.copy.TransformPoint(a.p);
            a.root.SetPositionAndRotation(position, a.copy.rotation * a.q);
            if (a.unionHead) a.root.localScale = a.s;
            else {
                // Local scale is multiplied per axis by the copy-to-parent lossy ratio. For
                // example, s=1, copy scale 1.5 and parent scale 0.5 give local 3, which is world
                // 1.5. Scale is left unchanged when any parent axis is near zero.
                var copyScale = a.copy.lossyScale; var parent = a.parent.lossyScale;
                if (Mathf.Abs(parent.x) > 0.00001f && Mathf.Abs(parent.y) > 0.00001f && Mathf.Abs(parent.z) > 0.00001f)
                    a.root.localScale = Vector3.Scale(a.s, new Vector3(copyScale.x / parent.x, copyScale.y / parent.y, copyScale.z / parent.z));
            }
        }
    }
    /// <summary>
    /// Writes only while the root is still under its recorded parent. Otherwise its pose is left as
    /// it is.
    /// </summary>
    static void Restore(Attachment a) {
        if (a.root && a.root.parent == a.parent) { a.root.localPosition = a.p; a.root.localRotation = a.q; a.root.localScale = a.s; }
    }
    public void Dispose() {
        // The flag makes repeated calls no-ops and stops all later Ticks.
        if (disposed) return; disposed = true;
        foreach (var a in attachments.Values) Restore(a);
        attachments.Clear();
    }
    sealed class Attachment { public Transform root, parent, copy; public Vector3 p, s; public Quaternion q; public bool unionHead; }
}
}
