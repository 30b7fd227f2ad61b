/*
 * Runs a short preview of one clip on a character's own Animator and puts everything back
 * afterwards. The constructor checks the Animator, controller, clip and bones against an
 * IntegrationContract and throws on any mismatch. Hand-mesh problems do not throw; they are
 * collected into GeometryStatus and only block the mesh swap. The constructor then records
 * renderer, bone, Animator and behaviour state and disables the listed behaviours. It builds a
 * manual playable graph holding the clip at speed 0. Evaluate samples a time and re-places ROOT in
 * a frame built from the captured aim. Dispose destroys the graph and restores the recorded state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace AcolyteAnimationTest
{
    /// <summary>
    /// The expected setup. paths must all resolve under the model. handBonePaths must match the
    /// hand renderer's bones in order. layers must match the controller's layer names in order.
    /// </summary>
    [Serializable] public sealed class IntegrationContract
    {
        public string[] paths;
        public string[] handBonePaths;
        public string originalMeshName;
        public int originalVertexCount;
        public int originalIndexCount;
        public string controllerName;
        public string[] layers;
    }

    /// <summary>
    /// Short-lived preview on the model's native Animator.  It samples the
    /// imported clip through a manually evaluated playable graph and restores
    /// the renderers, poses, Animator settings and procedural behaviours on
    /// disposal.
    /// </summary>
    public sealed class PreviewSession : IDisposable
    {
        private readonly Animator animator; private readonly SkinnedMeshRenderer hand, weapon;
        private readonly Mesh originalMesh; private readonly bool handEnabled, weaponEnabled,
            rootMotion, fireEvents, handActive, handOffscreen; private readonly Bounds handBounds;
        /// <summary>
        /// LookRotation of the flat aim followed by a yaw about world up; Evaluate uses it in place
        /// of the model's own rotation.
        /// </summary>
        private readonly Transform previewRoot; public const float AttackYawDegrees = 90f; private readonly Quaternion capturedAttackFrame;
        private readonly Vector3 nativeRootAnchorInModelSpace;
        private readonly float rootRegistrationStrength;
        private bool registrationCaptured; private Vector3 authoredRegistrationOffset;
        public Vector3 CapturedHorizontalAim {get;} public float ForwardOffsetUnits {get;}
        /// <summary>
        /// Flat aim times ForwardOffsetUnits; an aim of (0,0,1) with 0.5 units gives (0,0,0.5).
        /// </summary>
        public Vector3 WorldVisualOffset => CapturedHorizontalAim*ForwardOffsetUnits;
        // Captured at the first evaluation as the clip's ROOT position
        // relative to the native ROOT anchor.
        public Vector3 AuthoredRegistrationOffsetInModelSpace =>
            authoredRegistrationOffset;
        /// <summary>
        /// World-space form of the offset that Evaluate subtracts. It is scaled by lossy scale,
        /// rotated into the attack frame, negated and weighted by the registration strength.
        /// </summary>
        public Vector3 WorldRegistrationCorrection =>
            -(capturedAttackFrame * Vector3.Scale(animator.transform.lossyScale,
                authoredRegistrationOffset)) * rootRegistrationStrength;
        private readonly AnimatorCullingMode culling; private readonly Pose[] poses;
        private readonly BehaviourState[] behaviours; private readonly RuntimeAnimatorController controller;
        private PlayableGraph graph; private AnimationClipPlayable playable; private bool disposed;
        /// <summary>
        /// After disposal this reads 1; otherwise it is playable time over Duration, clamped to [0,
        /// 1].
        /// </summary>
        public readonly float Duration; public float NormalizedTime => disposed ? 1f :
            Mathf.Clamp01((float)playable.GetTime() / Duration);
        public bool IsDisposed => disposed;
        public string GeometryStatus {get;} public bool GeometrySubstituted {get;}
        public int EvaluationCount {get;private set;}
        public bool MotionObserved {get;private set;}
        /// <summary>
        /// Joins names with "/" from the child of root down to t, so root/Armature/ROOT gives
        /// "Armature/ROOT". A chain that never reaches root yields "&lt;outside model&gt;".
        /// </summary>
        static string Path(Transform root, Transform t)
        {
            if(!t) return "<null>"; string s=t.name;
            while(t.parent && t.parent!=root) {t=t.parent; s=t.name+"/"+s;}
            return t.parent==root? s : "<outside model>";
        }

        /// <summary>
        /// Every check before the try block throws before any state is changed. Once changes start,
        /// a failure runs Dispose and then rethrows, so partial setup is undone.
        /// </summary>
        public PreviewSession(Animator target, AnimationClip clip, Mesh handMesh,
                              IntegrationContract contract, Behaviour[] extraProcedural = null,
                              Vector3? aimAtStart = null, float visualForwardOffset = 0f,
                              float registrationStrength = 1f,
                              float expectedLength = 0.98333335f,
                              bool substituteHand = true,
                              float yawDegrees = AttackYawDegrees)
        {
            if(!target||!target.enabled||!target.isActiveAndEnabled||!target.avatar||
               !target.avatar.isValid||!target.runtimeAnimatorController)
                throw new InvalidOperationException("Native active Animator/Avatar/controller required");
            animator=target; controller=target.runtimeAnimatorController;
            previewRoot=animator.transform.Find("Armature/ROOT");
            if(!previewRoot) throw new InvalidOperationException("Native ROOT missing");
            // The anchor is taken before any sampling, so it reflects the native ROOT placement.
            nativeRootAnchorInModelSpace=animator.transform.InverseTransformPoint(
                previewRoot.position);
            rootRegistrationStrength=VisualPlacement.BoundRootRegistration(
                registrationStrength);
            if (aimAtStart == null)
                throw new InvalidOperationException("Captured horizontal aim required");
            // Aim is flattened onto the horizontal plane; a near-vertical aim with squared length
            // under 1e-8 is refused.
            Vector3 flatAim = Vector3.ProjectOnPlane(aimAtStart.Value, Vector3.up);
            if (flatAim.sqrMagnitude < 1e-8f)
                throw new InvalidOperationException(
                    "Horizontal aim undefined; preview refused without guessing");
            CapturedHorizontalAim = flatAim.normalized;
            ForwardOffsetUnits = VisualPlacement.Sanitize(visualForwardOffset);
            if (float.IsNaN(yawDegrees) || float.IsInfinity(yawDegrees))
                yawDegrees = AttackYawDegrees;
            capturedAttackFrame = Quaternion.LookRotation(
                CapturedHorizontalAim, Vector3.up) *
                Quaternion.AngleAxis(yawDegrees, Vector3.up);
            if(controller.name!=contract.controllerName || animator.layerCount!=contract.layers.Length ||
               Enumerable.Range(0,animator.layerCount).Any(i=>animator.GetLayerName(i)!=contract.layers[i]))
                throw new InvalidOperationException("Native controller differs from the audited installation");
            // The clip must have no events, must not be legacy, and must be within 1e-5 seconds of
            // expectedLength.
            if(clip.events.Length!=0 || clip.legacy || Math.Abs(clip.length-expectedLength)>1e-5f)
                throw new InvalidOperationException("Unexpected clip or animation events");
            if(contract.paths.Any(p=>!animator.transform.Find(p)))
                throw new InvalidOperationException("Missing animation bone path");
            hand=animator.transform.Find("right_arm")?.GetComponent<SkinnedMeshRenderer>();
            weapon=animator.transform.Find("Acolyte_Weapon_geo")?.GetComponent<SkinnedMeshRenderer>();
            originalMesh=hand? hand.sharedMesh:null;
            // Geometry problems collect here instead of throwing; any entry at all disables
            // substitution.
            var issues=new List<string>();
            if(!hand)issues.Add("direct right_arm renderer missing");
            if(!weapon)issues.Add("direct weapon renderer missing");
            if(hand && (!hand.transform.parent || !hand.transform.parent.gameObject.activeInHierarchy))issues.Add("hand parent inactive");
            if(weapon && (!weapon.gameObject.activeInHierarchy || !weapon.sharedMesh))issues.Add("weapon inactive or mesh missing");
            if(!originalMesh)issues.Add("original hand mesh missing");else
            {
                if(originalMesh.name!=contract.originalMeshName)issues.Add("mesh name '"+originalMesh.name+"' expected '"+contract.originalMeshName+"'");
                if(originalMesh.vertexCount!=contract.originalVertexCount)issues.Add($"vertices {originalMesh.vertexCount} expected {contract.originalVertexCount}");
                if(originalMesh.subMeshCount!=1)issues.Add($"submeshes {originalMesh.subMeshCount} expected 1");
                else if(originalMesh.GetIndexCount(0)!=contract.originalIndexCount)issues.Add($"indices {originalMesh.GetIndexCount(0)} expected {contract.originalIndexCount}");
            }
            if(hand)
            {var actual=hand.bones.Select(t=>Path(animator.transform,t)).ToArray();
             if(actual.Length!=contract.handBonePaths.Length)issues.Add($"bones {actual.Length} expected {contract.handBonePaths.Length}");
             // Gives the first differing index over the shared length, or -1 when all match. A
             // length mismatch is reported separately.
             int diff=Enumerable.Range(0,Math.Min(actual.Length,contract.handBonePaths.Length)).Where(i=>actual[i]!=contract.handBonePaths[i]).DefaultIfEmpty(-1).First();
             if(diff>=0)issues.Add($"bone[{diff}] '{actual[diff]}' expected '{contract.handBonePaths[diff]}'");}
            // Turning substitution off clears handMesh, so the swap is always declined with its
            // own message.
            if (!substituteHand) handMesh = null;
            if(!handMesh)issues.Add(substituteHand ?
                "optional hand-only asset missing" :
                "hand substitution not used by this clip");
            else if(!originalMesh || handMesh.vertexCount!=originalMesh.vertexCount ||
                    handMesh.subMeshCount!=1 || handMesh.GetIndexCount(0)!=4626)
                issues.Add("hand-only asset layout incompatible");
            else if(!originalMesh.isReadable || !handMesh.isReadable)
                issues.Add("hand skin data unavailable for safe comparison");
            else if(!handMesh.vertices.SequenceEqual(originalMesh.vertices) ||
                    !handMesh.boneWeights.SequenceEqual(originalMesh.boneWeights) ||
                    !handMesh.bindposes.SequenceEqual(originalMesh.bindposes))
                issues.Add("hand-only vertices, weights or bind poses differ from native mesh");
            // True only when the issue list is empty, which also guarantees hand is non-null in
            // the status string.
            GeometrySubstituted=issues.Count==0;
            GeometryStatus=GeometrySubstituted?
                $"hand-only mesh accepted; previous activeSelf={hand.gameObject.activeSelf}; preview activation enabled":
                string.Join("; ",issues)+"; original geometry/activation retained; playback allowed";
            // Local TRS snapshots of each distinct contract bone, used by Dispose. The Find calls
            // cannot return null because every path was checked above.
            poses=contract.paths.Select(target.transform.Find).Distinct().Select(t=>new Pose{t=t,p=t.localPosition,q=t.localRotation,s=t.localScale}).ToArray();
            // Procedural behaviours whose nearest Animator is the target, matched by full type
            // name, plus any extras. Nulls and duplicates are dropped, and each keeps its enabled
            // flag.
            behaviours=(target.GetComponentsInChildren<Behaviour>(true).Where(b=>b && b.GetComponentInParent<Animator>()==target &&
                        (b.GetType().FullName=="DynamicBone" || b.GetType().FullName=="RoR2.AimAnimator" || b.GetType().FullName=="RoR2.BoneCopyTransforms"))
                      .Concat(extraProcedural ?? Array.Empty<Behaviour>()).Where(b=>b)
                      .Distinct().Select(b=>new BehaviourState{b=b,enabled=b.enabled}).ToArray());
            // Recorded before the try block so that Dispose can always put these values back.
            handEnabled=hand && hand.enabled; weaponEnabled=weapon && weapon.enabled; handActive=hand && hand.gameObject.activeSelf;
            handOffscreen= hand && hand.updateWhenOffscreen; handBounds= hand? hand.localBounds:new Bounds();
            rootMotion= animator.applyRootMotion; fireEvents= animator.fireEvents; culling= animator.cullingMode;Duration=clip.length;
            try
            {
                foreach(var x in behaviours) x.b.enabled=false;
                // While swapped, the hand updates offscreen and its GameObject is forced active;
                // Dispose restores both plus localBounds.
                if(GeometrySubstituted){hand.sharedMesh=handMesh;hand.updateWhenOffscreen=true;hand.gameObject.SetActive(true);}
                if(hand && substituteHand)hand.enabled=true; if(weapon)weapon.enabled=true;
                // Root motion and events are off, and AlwaysAnimate keeps culling from skipping
                // sampled poses.
                animator.applyRootMotion=false;animator.fireEvents=false;animator.cullingMode=AnimatorCullingMode.AlwaysAnimate;
                graph=PlayableGraph.Create("Acolyte local animation test");
                // In manual mode with speed 0, the graph moves only when Evaluate sets a time and
                // evaluates it.
                graph.SetTimeUpdateMode(DirectorUpdateMode.Manual);
                playable=AnimationClipPlayable.Create(graph,clip);
                playable.SetApplyFootIK(false);playable.SetApplyPlayableIK(false);playable.SetSpeed(0);
                AnimationPlayableOutput.Create(graph,"Acolyte animation only",animator).SetSourcePlayable(playable);
                graph.Play();
                // The first evaluation at time 0 captures the registration offset and the
                // reference bone poses.
                Evaluate(0f);
            }
            catch{Dispose();throw;}
        }
        struct BehaviourState{public Behaviour b;public bool enabled;}
        struct Pose{public Transform t;public Vector3 p,s;public Quaternion q;}
        /// <summary>
        /// Throws after disposal or if the Animator was disabled or its controller replaced
        /// mid-session.
        /// </summary>
        public void Evaluate(float seconds)
        {
            if(disposed)throw new ObjectDisposedException(nameof(PreviewSession));
            if(!animator || !animator.isActiveAndEnabled || animator.runtimeAnimatorController!=controller)
                throw new InvalidOperationException("Character/model changed during preview");
            // The time is clamped to [0, Duration], and Evaluate(0) applies the pose at that time
            // without advancing.
            playable.SetTime(Mathf.Clamp(seconds,0f,Duration));graph.Evaluate(0f);
            // Re-place ROOT in the captured attack frame, less the scaled
            // registration offset, plus the forward visual offset.
            Transform parent = animator.transform;
            // ROOT's freshly sampled position and rotation, expressed in model space.
            Vector3 current = parent.InverseTransformPoint(
                previewRoot.parent.TransformPoint(previewRoot.localPosition));
            Quaternion currentRot = Quaternion.Inverse(parent.rotation) *
                previewRoot.parent.rotation * previewRoot.localRotation;
            // Only the first call records the offset; later frames reuse it. With an anchor at the
            // origin and a first sample of (0,0.1,0.3) at strength 1, the first frame lands ROOT
            // at parent.position plus the visual offset.
            if(!registrationCaptured)
            {
                authoredRegistrationOffset=current-
                    nativeRootAnchorInModelSpace;
                registrationCaptured=true;
            }
            current-=authoredRegistrationOffset*rootRegistrationStrength;
            previewRoot.position=parent.position+capturedAttackFrame*
                Vector3.Scale(parent.lossyScale,current)+WorldVisualOffset;
            previewRoot.rotation= capturedAttackFrame * currentRot;
            EvaluationCount++;
            // The first call stores reference poses. Afterwards MotionObserved latches true once
            // any bone moves over 1e-4 units or turns over 0.1 degrees.
            if(firstPose==null)firstPose=poses.Select(p=>new Pose{t=p.t,p=p.t.localPosition,q=p.t.localRotation,s=p.t.localScale}).ToArray();
            else MotionObserved|=firstPose.Any(p=>p.t && (Vector3.Distance(p.t.localPosition,p.p)>1e-4f||Quaternion.Angle(p.t.localRotation,p.q)>.1f));
        }
        private Pose[] firstPose;
        /// <summary>
        /// Safe to call twice. The graph is destroyed first so it no longer drives the Animator.
        /// Animator.Update(0) runs only while the same controller is still active.
        /// </summary>
        public void Dispose()
        {
            if(disposed)return;disposed=true;
            try
            {
                if(graph.IsValid())graph.Destroy();
                if(hand){
                    if(GeometrySubstituted){hand.sharedMesh=originalMesh;hand.gameObject.SetActive(handActive);hand.updateWhenOffscreen=handOffscreen;hand.localBounds=handBounds;}
                    hand.enabled=handEnabled;
                }
                if(weapon)weapon.enabled=weaponEnabled;
                foreach(var p in poses)if(p.t){p.t.localPosition=p.p;p.t.localRotation=p.q;p.t.localScale=p.s;}
                if(animator){animator.applyRootMotion=rootMotion;animator.fireEvents=fireEvents;animator.cullingMode=culling;
                 if(animator.isActiveAndEnabled && animator.runtimeAnimatorController==controller)animator.Update(0f);}
            }
            finally{ foreach(var b in behaviours) if(b.b) b.b.enabled=b.enabled; }
        }
    }
}
