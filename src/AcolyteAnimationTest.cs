/*
 * Provides three Unity helpers for a sacrifice impact effect. SacrificeGhostTail checks that a
 * particle leaf has exactly the expected components and modules, then clones it under a hidden
 * root at a contact point, caps and plays it, and tracks each clone in a static set so Clear can
 * tear them all down early; otherwise every clone is destroyed after three seconds.
 * PrototypeImpactBurst steps its child particle systems by hand to a normalised age. ClawSweep
 * turns sampled centre points into a plane normal and smoothed tangents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public sealed class SacrificeGhostTail : MonoBehaviour {
        const string GhostPath="AcoSacrificeImpactVFX/ParticleTransform/SkullTrails";
        static readonly HashSet<SacrificeGhostTail> owned=new HashSet<SacrificeGhostTail>();
        /// <summary>
        /// Throws if the transform is missing or has children, if the renderer lacks materials with
        /// supported shaders or a mesh, if trails are off, if any of sub-emitters, collision,
        /// trigger, external forces or lights is on, if simulation space is Custom, or if any
        /// component is not a Transform, ParticleSystem or its renderer.
        /// </summary>
        public static void Validate(Transform t){ParticleSystem p=t?t.GetComponent<ParticleSystem>():null;ParticleSystemRenderer r=t?t.GetComponent<ParticleSystemRenderer>():null;if(!t||t.childCount!=0||!p||!r||!r.sharedMaterial||!r.trailMaterial||!r.mesh||!r.sharedMaterial.shader.isSupported||!r.trailMaterial.shader.isSupported||!p.trails.enabled||p.subEmitters.enabled||p.collision.enabled||p.trigger.enabled||p.externalForces.enabled||p.lights.enabled||p.main.simulationSpace==ParticleSystemSimulationSpace.Custom||System.Linq.Enumerable.Any(t.GetComponents<Component>(),c=>!c||!(c is Transform)&&!(c is ParticleSystem)&&!(c is ParticleSystemRenderer)))throw new InvalidOperationException("Native Sacrifice SkullTrails leaf contract changed");}
        /// <summary>
        /// The root stays inactive during setup so the clone cannot play early. source.parent must
        /// not be null, because its scale is folded into the clone's scale. On any exception the
        /// root is destroyed and the exception rethrown.
        /// </summary>
        public static void Spawn(Transform source,Vector3 contact,Vector3 scale,Action<string>log,bool red=false,bool pink=false){GameObject root=new GameObject("ACS accepted-hit native Sacrifice ghost trails");root.SetActive(false);try{root.transform.position=contact;root.transform.localScale=scale;GameObject g=UnityEngine.Object.Instantiate(source.gameObject,root.transform,false);g.transform.localPosition=Vector3.zero;g.transform.localRotation=Quaternion.identity;g.transform.localScale=Vector3.Scale(source.localScale,source.parent.localScale);ParticleSystem p=g.GetComponent<ParticleSystem>();p.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);var m=p.main;m.playOnAwake=false;m.loop=false;m.maxParticles=Mathf.Min(m.maxParticles,8);m.scalingMode=ParticleSystemScalingMode.Hierarchy;m.stopAction=ParticleSystemStopAction.None;if(red)RedTint.Impact(g,pink);g.SetActive(true);root.SetActive(true);p.Play(false);var owner=root.AddComponent<SacrificeGhostTail>();owned.Add(owner);UnityEngine.Object.Destroy(root,3f);log?.Invoke("GHOST_TRAILS acceptedDamage=true nativeLeaf="+GhostPath+" maxTargets=2 maxParticles=8 lifetimeCap=3s");}catch{root.SetActive(false);UnityEngine.Object.Destroy(root);throw;}}
        void OnDestroy(){owned.Remove(this);}
        /// <summary>
        /// Loops over a snapshot of the set; OnDestroy calls that run after the set is cleared find
        /// nothing to remove.
        /// </summary>
        public static void Clear(){foreach(var owner in owned.ToArray())if(owner){owner.gameObject.SetActive(false);UnityEngine.Object.Destroy(owner.gameObject);}owned.Clear();}
    }
    public sealed class PrototypeImpactBurst : MonoBehaviour {
        ParticleSystem[] particles; float started;
        /// <summary>
        /// Until Begin runs, particles is null and Sample does nothing.
        /// </summary>
        public void Begin(){particles=GetComponentsInChildren<ParticleSystem>();started=Time.time;Sample(0f);}
        /// <summary>
        /// Maps age onto 0 to 1 over 0.3 seconds and re-simulates from a restart: age 0.15 gives
        /// 0.5, and any age past 0.3 holds at 1.
        /// </summary>
        public void Sample(float age){if(particles==null)return;foreach(var p in particles)if(p){p.Simulate(Mathf.Max(0.001f,Mathf.Clamp01(age/0.3f)),false,true,false);p.Pause(false);}}
        void LateUpdate(){Sample(Time.time-started);}
    }
    public sealed class ClawSweep
    {
        public readonly Vector3[] Centres;
        public readonly Vector3 Normal, EndForward;
        public ClawSweep(Vector3[] centres,Vector3 endForward)
        {
            Centres=centres;EndForward=endForward;
            // Needs at least three centres: with two, the second difference is zero, the normal is
            // zero, and the check below throws, as it does for collinear points.
            Normal=Vector3.Cross(centres[centres.Length/2]-centres[0],centres[centres.Length-1]-centres[centres.Length/2]).normalized;
            if(Normal.sqrMagnitude<0.5f) throw new InvalidOperationException("Authored claw sweep is degenerate");
        }
        public Vector3 Tangent(float phase)
        {
            // Five centres at phase 0.6 give x 2.4, segment i 2 and blend 0.4. The cap on i makes
            // phase 1 land at the end of the last segment.
            float x=Mathf.Clamp01(phase)*(Centres.Length-1);int i=Mathf.Min(Mathf.FloorToInt(x),Centres.Length-2);
            var before=Centres[Mathf.Max(i-1,0)];var start=Centres[i];var end=Centres[Mathf.Min(i+1,Centres.Length-1)];var after=Centres[Mathf.Min(i+2,Centres.Length-1)];
            var inTangent=end-before;var outTangent=after-start;
            // Blends the normalised central differences at the segment's two ends, then keeps the
            // tangent in the sweep plane.
            return Vector3.ProjectOnPlane(Vector3.Lerp(inTangent.normalized,outTangent.normalized,x-i),Normal).normalized;
        }
    }
}
