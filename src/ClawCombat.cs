/*
 * Resolves the claw melee: detection, hit application and accepted-hit effects. ClawGeometry
 * builds three local boxes, which can be widened by Scaled or Expanded and turned by Orientation.
 * ClawDetection samples those boxes on the authoritative client and reports each new enemy HurtBox
 * once. ClawCombat.Hit applies the damage on the server once per HealthComponent. Only after a
 * DirectDamageReceipt confirms the hit does it heal, push, run proc hooks, apply expunge effects
 * and possibly schedule a half-damage echo. ClawImpactVfx draws up to four cloned impact bursts on
 * the client, and the static lastEchoSound map throttles echo sounds across all instances.
 */
using System;using System.Collections.Generic;using RoR2;using UnityEngine;using UnityEngine.Networking;using A=AcolyteRebalance;using N=AcolyteAnimationTest.NoGraceRules;using Nk=AcolyteAnimationTest.Nkuhana;
namespace AcolyteAnimationTest{public sealed class ClawCombat:IDisposable{public const float DamageCoefficient=8f;readonly CharacterBody attacker;readonly float damage;readonly bool crit;readonly Func<bool> active;readonly Action<GameObject>impact;readonly Action<string>log;readonly Action<Vector3>feedback;readonly float upwardImpulse;readonly HashSet<HealthComponent>attempted=new HashSet<HealthComponent>();bool disposed,utilityGiven;public static Action<CharacterBody,Vector3>EchoImpact;public int Accepted{get;private set;}public int Expunged{get;private set;}
 /// <summary>
 /// Crit is rolled once here, so every target struck through this instance shares the same crit
 /// result. Damage is fixed at construction: with attacker.damage 12 and the default coefficient 8
 /// it is 96. The coefficient and impulse pass through ClawVfx.Bound with 8 and 1350 as the other
 /// first arguments.
 /// </summary>
 public ClawCombat(CharacterBody attacker,float coefficient,Func<bool>active,Action<GameObject>impact,Action<string>log,Action<Vector3>feedback=null,float upwardImpulse=0f){this.attacker=attacker;this.active=active;this.impact=impact;this.log=log;this.feedback=feedback;this.upwardImpulse=ClawVfx.Bound(upwardImpulse,1350f,0f,1600f);damage=attacker.damage*ClawVfx.Bound(coefficient,DamageCoefficient,0f,100f);crit=Util.CheckRoll(attacker.crit,attacker.master);}
/// <summary>
/// The guards keep damage server-only and finite and skip self, allies, None and Neutral teams.
/// attempted.Add runs last, so one HealthComponent is tried at most once per instance, even if it
/// has several hurtboxes or the hit is later rejected.
/// </summary>
public void Hit(HurtBox hurt){if(disposed||!NetworkServer.active||!active()||!attacker||!attacker.healthComponent||!attacker.healthComponent.alive||!attacker.teamComponent||!hurt||!hurt.healthComponent||!hurt.healthComponent.alive||damage<=0||float.IsNaN(damage)||float.IsInfinity(damage))return;var t=hurt.healthComponent;var b=t.body;if(!b||b==attacker||!b.teamComponent)return;var aT=attacker.teamComponent.teamIndex;var bT=b.teamComponent.teamIndex;if(bT==aT||bT==TeamIndex.None||bT==TeamIndex.Neutral)return;if(!TeamMask.GetEnemyTeams(aT).HasTeam(bT)||!attempted.Add(t))return;
// The contact point is taken before TakeDamage, while the hurtbox is as it was before the hit.
// Expunge adds the DoT bit to the damage type, and Classic202 adds WeakOnHit. IgnoreConfusion is
// set only when Nk.Any holds for the attacker.
var feedbackContact=FeedbackContact(hurt,attacker.corePosition);bool expunge=NoGrace.Expunge(b);if(expunge)Expunged++;var type=(Plugin.Classic202?DamageType.WeakOnHit:DamageType.Generic)|(expunge?DamageType.DoT:DamageType.Generic);var info=new DamageInfo{attacker=attacker.gameObject,inflictor=attacker.gameObject,damage=damage,crit=crit,damageColorIndex=NoGrace.ColorFor(expunge),force=Vector3.zero,position=hurt.transform.position,inflictedHurtbox=hurt,procCoefficient=1f,damageType=new DamageTypeCombo(type,Nk.Any(attacker)?DamageTypeExtended.IgnoreConfusion:DamageTypeExtended.Generic,DamageSource.Special)};
// Every damage report raised during TakeDamage goes to the receipt along with info.rejected. The
// handler is removed in finally, so it cannot outlive this call even if TakeDamage throws.
var receipt=new A.DirectDamageReceipt(info,t,N.ClawLifestealFor(expunge));Action<DamageReport>observe=report=>{if(report!=null)receipt.ObserveReport(report.damageInfo,report.victim,info.rejected,report.damageDealt);};GlobalEventManager.onServerDamageDealt+=observe;try{t.TakeDamage(info);}finally{GlobalEventManager.onServerDamageDealt-=observe;}
// An unconfirmed hit returns before Accepted is counted, so it gets no heal, impulse, proc, impact
// or buff. The impulse is skipped when the victim's body flags share any bit with the cast mask.
// OnHitEnemy and OnHitAll run only while the target still exists, and HealingDisabled is added
// only to an expunged victim that is still alive.
if(!receipt.Accepted||info.rejected){log?.Invoke("CLAW_HIT_UNCONFIRMED rejected="+info.rejected+"; no healing, feedback or impulse");return;}Accepted++;if(NetworkServer.active&&attacker&&attacker.healthComponent&&attacker.healthComponent.alive&&receipt.TryConsumeHealing(out float healAmount))attacker.healthComponent.Heal(healAmount,default,true);if(upwardImpulse>0f&&t&&t.alive&&(b.bodyFlags&(CharacterBody.BodyFlags)81920)==0)t.TakeDamageForce(new PhysForceInfo{force=Vector3.up*upwardImpulse,ignoreGroundStick=true,respectKnockupImmune=true,doNotExceed=true});if(t){GlobalEventManager.instance.OnHitEnemy(info,t.gameObject);GlobalEventManager.instance.OnHitAll(info,t.gameObject);impact?.Invoke(t.gameObject);}feedback?.Invoke(feedbackContact);if(expunge&&b&&b.healthComponent&&b.healthComponent.alive)b.AddTimedBuff(RoR2.RoR2Content.Buffs.HealingDisabled,N.ExpungeHealingDisabledSeconds);
// utilityGiven is set before GiveStock is called, so only the first expunge of this instance can
// grant a stock, even if the grant fails. The message is logged only when GiveStock reports
// success.
if(expunge&&!utilityGiven){utilityGiven=true;if(NoGrace.GiveStock(attacker.skillLocator?attacker.skillLocator.utility:null))log?.Invoke("NO_GRACE claw expunge: +1 Utility stock");}
log?.Invoke("CLAW_HIT_ACCEPTED baseDamage="+damage+" healFraction="+N.ClawLifestealFor(expunge)+" proc=1 weaken="+Plugin.Classic202+" healingDisabled="+expunge+" expunged="+expunge);
// Soul extraction starts only for a target that survived the accepted hit.
if(Nk.Has(attacker)&&b&&t&&t.alive)SoulExtraction.Begin(attacker,b,log);
// The values are copied into locals so the delayed closure does not capture this instance. The
// echo still fires after Dispose, and EchoHit has no attempted set, so it can strike the same
// target again. Example: 96 base damage gives a 48 echo, delayed by EchoRule.Delay at the attack
// speed current when it is scheduled.
if(EchoRule.InEcho(attacker)){var eA=attacker;var eH=hurt;float eD=damage*.5f;var eL=log;DelayedStrikes.Schedule(EchoRule.Delay(attacker.attackSpeed),()=>EchoHit(eA,eH,eD,eL));}}
/// <summary>
/// Runs when the delay expires and checks its own guards then, because the attacker or target may
/// have died in the meantime. The echo rolls a new crit, never expunges, uses the default colour
/// and leaves out IgnoreConfusion.
/// </summary>
public static bool EchoHit(CharacterBody attacker,HurtBox hurt,float damage,Action<string>log){if(!NetworkServer.active||!attacker||!attacker.healthComponent||!attacker.healthComponent.alive||!DashStrike.Enemy(attacker,hurt)||damage<=0||float.IsNaN(damage)||float.IsInfinity(damage))return false;var t=hurt.healthComponent;var effectOrigin=FeedbackContact(hurt,attacker.corePosition);var info=new DamageInfo{attacker=attacker.gameObject,inflictor=attacker.gameObject,damage=damage,crit=Util.CheckRoll(attacker.crit,attacker.master),force=Vector3.zero,position=hurt.transform.position,inflictedHurtbox=hurt,procCoefficient=1f,damageColorIndex=DamageColorIndex.Default,damageType=new DamageTypeCombo(Plugin.Classic202?DamageType.WeakOnHit:DamageType.Generic,DamageTypeExtended.Generic,DamageSource.Special)};
// This follows the same pattern as Hit, but healing uses the fixed N.ClawLifesteal rather than the
// expunge-dependent fraction.
var receipt=new A.DirectDamageReceipt(info,t,N.ClawLifesteal);Action<DamageReport>observe=report=>{if(report!=null)receipt.ObserveReport(report.damageInfo,report.victim,info.rejected,report.damageDealt);};GlobalEventManager.onServerDamageDealt+=observe;try{t.TakeDamage(info);}finally{GlobalEventManager.onServerDamageDealt-=observe;}
// A confirmed echo heals and runs proc hooks, but it applies no upward impulse, impact callback or
// HealingDisabled buff.
if(!receipt.Accepted||info.rejected)return false;if(attacker.healthComponent.alive&&receipt.TryConsumeHealing(out float healAmount))attacker.healthComponent.Heal(healAmount,default,true);if(t){GlobalEventManager.instance.OnHitEnemy(info,t.gameObject);GlobalEventManager.instance.OnHitAll(info,t.gameObject);}
// Echo replays must not stack the distant combat sample: 0.2 s per Acolyte collapses a burst to one source.
if(!lastEchoSound.TryGetValue(attacker,out float lastAt)||Time.time-lastAt>0.2f){lastEchoSound[attacker]=Time.time;try{EchoImpact?.Invoke(attacker,effectOrigin);}catch(Exception ex){log?.Invoke("CLAW_ECHO sound: "+ex.Message);}}
// Returns true only for a hit the receipt confirmed and that was not rejected.
log?.Invoke("CLAW_ECHO_HIT damage="+damage+" proc=1");return true;}
/// <summary>
/// Entries are otherwise never removed, so this is the only way to release the stored body
/// references.
/// </summary>
public static void ClearEcho(){lastEchoSound.Clear();}
/// <summary>
/// Maps each attacker body to the Time.time of its last echo sound, shared by all ClawCombat
/// instances.
/// </summary>
static readonly Dictionary<CharacterBody,float>lastEchoSound=new Dictionary<CharacterBody,float>();
// Feedback on the enemer's surface, not at raw model pivot/origin.
public static Vector3 FeedbackContact(HurtBox hurt,Vector3 observer){var col=hurt.GetComponent<Collider>();var fallback=hurt.transform.position;if(!col||!col.enabled)return fallback;var c=col.ClosestPoint(observer);var d=observer-c;if(d.sqrMagnitude<=1e-8f){var away=observer-col.bounds.center;if(away.sqrMagnitude<=1e-8f)away=Vector3.up;var outsidePoint=col.bounds.center+away.normalized*(col.bounds.extents.magnitude+1);c=col.ClosestPoint(outsidePoint);d=outsidePoint-c;}if(d.sqrMagnitude<=1e-8f)return c;return c+d.normalized*.05f;}
/// <summary>
/// After this, Hit returns at once. Echoes already scheduled are not affected.
/// </summary>
public void Dispose(){disposed=true;attempted.Clear();}}
/// <summary>
/// seen keeps each HealthComponent reported across every Sample call until Clear, so a target is
/// reported once per swing. The 32-slot buffer only grows.
/// </summary>
public sealed class ClawDetection{readonly HashSet<HealthComponent>seen=new HashSet<HealthComponent>();Collider[]buffer=new Collider[32];public int Count=>seen.Count;public void Clear(){seen.Clear();Array.Clear(buffer,0,buffer.Length);}
 /// <summary>
 /// Detection requires effective authority, not the server. A query that fills the buffer exactly
 /// may have been cut short, so the buffer doubles (32 to 64) and the same box is queried again.
 /// Each slot is cleared after it is read so no stale collider is kept. The team filter is the same
 /// as in ClawCombat.Hit.
 /// </summary>
 public void Sample(CharacterBody attacker,ClawGeometry geometry,Vector3 origin,Quaternion orientation,bool active,Action<HurtBox>detected){if(!active||!attacker||!attacker.hasEffectiveAuthority||!attacker.healthComponent||!attacker.healthComponent.alive||!attacker.teamComponent)return;var aT=attacker.teamComponent.teamIndex;for(int i=0;i<ClawGeometry.Count;i++){var box=geometry.Box(i);int n;while((n=Physics.OverlapBoxNonAlloc(origin+orientation*box.Center,box.Size*.5f,buffer,orientation,LayerIndex.entityPrecise.mask,QueryTriggerInteraction.Collide))==buffer.Length)Array.Resize(ref buffer,checked(buffer.Length*2));for(int j=0;j<n;j++){var col=buffer[j];buffer[j]=null;var h=col?col.GetComponent<HurtBox>():null;var t=h?h.healthComponent:null;var body=t?t.body:null;if(!t||!t.alive||!body||body==attacker||!body.teamComponent)continue;var bT=body.teamComponent.teamIndex;if(bT==aT||bT==TeamIndex.None||bT==TeamIndex.Neutral||!TeamMask.GetEnemyTeams(aT).HasTeam(bT)||!seen.Add(t))continue;detected?.Invoke(h);}}}}
/// <summary>
/// Negative y values scale by Down and others by Up, while x and z scale by Horizontal. Box scales
/// the two corners; all factors are positive, so min stays min. Example: a bottom of -8.65 with
/// Down 1.25 becomes -10.8125.
/// </summary>
public sealed class ClawExpansion{public readonly float Horizontal,Down,Up;public ClawExpansion(float horizontal=2,float down=1.25f,float up=2){Horizontal=ClawVfx.Bound(horizontal,2,1,2);Down=ClawVfx.Bound(down,1.25f,1,1.5f);Up=ClawVfx.Bound(up,2,1,2);}public Vector3 Point(Vector3 p)=>new Vector3(p.x*Horizontal,p.y*(p.y<0?Down:Up),p.z*Horizontal);public ClawBox Box(ClawBox b)=>new ClawBox(Point(b.Center-b.Size*.5f),Point(b.Center+b.Size*.5f));}
/// <summary>
/// Not allowed in reaper form. During a transformation it is allowed only in echo form when the
/// backpack state is exactly BackpackActivate, not a subclass of it.
/// </summary>
public static class ClawForm{public static bool Supported(AcolyteFormController form,AcolyteBodySwapController swap,EntityStates.EntityState backpack)=>form&&swap&&!swap.isReaperForm&&(!form.inTransformation||form.isEchoForm&&backpack!=null&&backpack.GetType()==typeof(EntityStates.Acolyte.Backpack.BackpackActivate));}
// Frames 33...38 of the exported ExecutionerAxeSlam timeline, quantised to the body-state's 60 FPS clock.
public readonly struct ClawBox{public readonly Vector3 Center,Size;public ClawBox(Vector3 min,Vector3 max){Center=(min+max)*.5f;Size=max-min;}}
/// <summary>
/// ExportedFrames spans about 0.559 to 0.644 of progress. The window is half-open, so a progress
/// equal to End is already inactive.
/// </summary>
public readonly struct SwipeTiming{public readonly float Start,End;public SwipeTiming(float start,float end){Start=start;End=end;}public static SwipeTiming ExportedFrames=>new SwipeTiming(33f/59f,38f/59f);public bool Active(float progress)=>progress>=Start&&progress<End;}
public sealed class ClawGeometry{public const int Count=3;public const float Width071=5.5f,Front071=9.75f,Below071=8.65f;
// The centre box begins 0.35 m further back; its front end, the widths, heights and side boxes are unchanged.
public const float DefaultRearExtension=.35f;
/// <summary>
/// BoundRearExtension clamps to 0 to 0.75 and returns 0.35 for NaN or infinity.
/// </summary>
public readonly ClawBox Left,Centre,Right;public const float DefaultVerticalScale=2f,DefaultSideScale=1.5f;public static ClawGeometry Combat071=>new ClawGeometry(Width071,2f,Front071,Below071,.5f,2f,.005f,1f,.01f,DefaultRearExtension);public static float BoundRearExtension(float value)=>!float.IsNaN(value)&&!float.IsInfinity(value)?Mathf.Clamp(value,0f,.75f):DefaultRearExtension;
/// <summary>
/// With Combat071, cappedOverlap is min(0.01, 2, 9.75) = 0.01. Left spans x -2.75 to 0.0275 and z
/// -0.01 to 9.75, and Right mirrors it. So the side boxes overlap by width·sideOverlap across the
/// midline. Centre spans x ±2.75, y -8.65 to 0.5 and z -2.35 to 0.01, overlapping the sides in
/// depth.
/// </summary>
public ClawGeometry(float width,float rearReach,float frontReach,float below,float rearAbove,float frontAbove,float sideOverlap=.005f,float centreWidth=1,float depthOverlap=.01f,float rearExtension=0){float cappedOverlap=Mathf.Min(depthOverlap,Mathf.Min(rearReach,frontReach));Left=new ClawBox(new Vector3(-width*.5f,-below,-cappedOverlap),new Vector3(width*sideOverlap,frontAbove,frontReach));Centre=new ClawBox(new Vector3(-width*centreWidth*.5f,-below,-rearReach-BoundRearExtension(rearExtension)),new Vector3(width*centreWidth*.5f,rearAbove,cappedOverlap));Right=new ClawBox(new Vector3(-width*sideOverlap,-below,-cappedOverlap),new Vector3(width*.5f,frontAbove,frontReach));}
/// <summary>
/// Index 0 is Left, 1 is Centre and any other value is Right. The private constructor takes boxes
/// that are already transformed.
/// </summary>
public ClawBox Box(int index)=>index==1?Centre:index==0?Left:Right;ClawGeometry(ClawBox left,ClawBox centre,ClawBox right){Left=left;Centre=centre;Right=right;}public ClawGeometry Expanded(ClawExpansion expansion)=>new ClawGeometry(expansion.Box(Left),expansion.Box(Centre),expansion.Box(Right));
// Control surface for wideness. Side scales only X. Vertical scales both above and below.
public static float BoundScale(float value,float fallback)=>!float.IsNaN(value)&&!float.IsInfinity(value)?Mathf.Clamp(value,1f,3f):fallback;
/// <summary>
/// Scaled bounds side and vertical before S runs. S reads them at call time and sees the bounded
/// values, with NaN falling back to 1.5 and 2. Example: Left's min x of -2.75 at side 1.5 becomes
/// -4.125. z is never scaled.
/// </summary>
public ClawGeometry Scaled(float side,float vertical){ClawBox S(ClawBox b){var min=b.Center-b.Size*.5f;var max=b.Center+b.Size*.5f;return new ClawBox(new Vector3(min.x*side,min.y*vertical,min.z),new Vector3(max.x*side,max.y*vertical,max.z));}side=BoundScale(side,DefaultSideScale);vertical=BoundScale(vertical,DefaultVerticalScale);return new ClawGeometry(S(Left),S(Centre),S(Right));}
/// <summary>
/// The aim is flattened onto the horizontal plane, so pitch is dropped and the boxes stay upright.
/// </summary>
public static Quaternion Orientation(Vector3 capturedAim){return Quaternion.LookRotation(Vector3.ProjectOnPlane(capturedAim,Vector3.up).normalized,Vector3.up);}}
// Presentation-only; owns its objects and never touches hitboxes.
public sealed class ClawImpactVfx:IDisposable{public static readonly string[]Leaves={"ParticleTransform/Stars","ParticleTransform/StreakRings","ParticleTransform/AreaIndicator, Front"};
public const string AreaIndicatorLeaf="ParticleTransform/AreaIndicator, Front";readonly GameObject prefab;readonly Vector3 scale,modelScale;readonly float ghostScale;readonly Func<Quaternion>orientation;readonly Action<string>log;readonly bool enabled,ghostTrails,areaIndicator=true;readonly List<GameObject>owned=new List<GameObject>();
/// <summary>
/// Presentations counts the impacts shown by this instance; Hit stops at 4.
/// </summary>
public const string GhostLeaf="ParticleTransform/SkullTrails";bool disposed;public bool Red,Pink;public int Presentations{get;private set;}
 /// <summary>
 /// Defaults: identity orientation, no log, scale multiplier 2, ghost trails at 0.65.
 /// </summary>
 public ClawImpactVfx(GameObject prefab):this(prefab,Vector3.one,null,null,true,2f,true,.65f){}
 public ClawImpactVfx(GameObject prefab,Vector3 modelScale,Func<Quaternion>orientation,Action<string>log,bool enabled,float scaleMultiplier,bool ghostTrails,float ghostScale,bool areaIndicator):this(prefab,modelScale,orientation,log,enabled,scaleMultiplier,ghostTrails,ghostScale){this.areaIndicator=areaIndicator;}
 /// <summary>
 /// Example: modelScale one and multiplier 2 give a root scale of 0.65·2 = 1.3.
 /// </summary>
 public ClawImpactVfx(GameObject prefab,Vector3 modelScale,Func<Quaternion>orientation,Action<string>log,bool enabled=true,float scaleMultiplier=2f,bool ghostTrails=true,float ghostScale=.65f){this.modelScale=modelScale;this.ghostTrails=ghostTrails;this.ghostScale=ClawVfx.Bound(ghostScale,.65f,.25f,1f);this.prefab=prefab;scale=modelScale*(.65f*ClawVfx.Bound(scaleMultiplier,2f,.5f,4.5f));this.orientation=orientation;this.log=log;this.enabled=enabled;
  // Each leaf must be a childless particle system with a usable renderer and material, no extra
  // components and none of the listed modules or shape renderers. If any check fails, the
  // constructor throws and no instance is created.
  foreach(var leaf in Leaves){var tr=prefab?prefab.transform.Find(leaf):null;var system=tr?tr.GetComponent<ParticleSystem>():null;var r=tr?tr.GetComponent<ParticleSystemRenderer>():null;if(tr&&tr.childCount==0&&system&&tr.GetComponent<ParticleSystemRenderer>()&&r.sharedMaterial&&r.sharedMaterial.shader&&r.sharedMaterial.shader.isSupported&&(r.renderMode!=ParticleSystemRenderMode.Mesh||r.mesh)&&!Array.Exists(tr.GetComponents<Component>(),c=>!c||!(c is Transform)&&!(c is ParticleSystem)&&!(c is ParticleSystemRenderer))&&!system.subEmitters.enabled&&!system.trails.enabled&&!system.collision.enabled&&!system.trigger.enabled&&!system.externalForces.enabled&&system.main.simulationSpace!=ParticleSystemSimulationSpace.Custom&&!system.shape.meshRenderer&&!system.shape.skinnedMeshRenderer&&!system.shape.spriteRenderer)continue;throw new InvalidOperationException("Sacrifice impact leaf contract changed: "+leaf);}
  // A ghost-leaf check that fails only turns off ghost trails. The impact burst is kept.
  if(ghostTrails){try{SacrificeGhostTail.Validate(prefab?prefab.transform.Find(GhostLeaf):null);}catch(Exception ex){this.ghostTrails=false;log?.Invoke("GHOST_TRAILS unavailable; accepted-hit explosion retained: "+ex.Message);}}}
/// <summary>
/// The root stays inactive while it is built, so no clone plays before it is set up. It goes into
/// owned first, so Dispose can destroy it even if building fails.
/// </summary>
public void Hit(Vector3 contact){if(disposed||!NetworkClient.active||!enabled||Presentations>=4)return;var root=new GameObject("ACS accepted-hit isolated Sacrifice impact");root.SetActive(false);owned.Add(root);root.transform.SetPositionAndRotation(contact,orientation!=null?orientation():Quaternion.identity);root.transform.localScale=scale;
  // Each clone copies the source's pose relative to the prefab root. Hierarchy scaling lets the
  // root scale resize it. Seeds follow the clone's child index, 1701 upward, so they shift when
  // the area indicator is skipped. Stars start at one tenth of their speed.
  try{foreach(var leaf in Leaves){if(!areaIndicator&&leaf==AreaIndicatorLeaf)continue;var source=prefab.transform.Find(leaf);var clone=UnityEngine.Object.Instantiate(source.gameObject,root.transform,false);clone.transform.localPosition=(prefab.transform.worldToLocalMatrix*source.localToWorldMatrix).MultiplyPoint3x4(Vector3.zero);clone.transform.localRotation=Quaternion.Inverse(prefab.transform.rotation)*source.rotation;clone.transform.localScale=Vector3.Scale(source.localScale,source.parent.localScale);var system=clone.GetComponent<ParticleSystem>();system.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);var main=system.main;main.playOnAwake=false;main.loop=false;main.simulationSpeed=1;main.scalingMode=ParticleSystemScalingMode.Hierarchy;main.cullingMode=ParticleSystemCullingMode.AlwaysSimulate;main.stopAction=ParticleSystemStopAction.None;if(leaf.EndsWith("Stars"))main.startSpeedMultiplier*=.1f;system.useAutoRandomSeed=false;system.randomSeed=(uint)(1701+root.transform.childCount-1);system.Pause(false);clone.SetActive(true);}if(Red)RedTint.Impact(root,Pink);
   root.SetActive(true);root.AddComponent<PrototypeImpactBurst>().Begin();Presentations++;log?.Invoke("IMPACT_DISPATCH prefab="+prefab.name+" guid=dd4addef539fa87488db39e4133a198e leaves=Stars,StreakRings,AreaIndicatorFront contact="+contact+" scale="+scale+" presentation="+Presentations+"/4 localSoloClient=true rendered=unverified");
   // The destroyed root stays in owned. Dispose skips it because of its null-like check.
   UnityEngine.Object.Destroy(root,.3f);
   // Ghost tails appear only on the first two presentations. A failure there is logged, not
   // rethrown.
   if(ghostTrails&&Presentations<=2)
    try{SacrificeGhostTail.Spawn(prefab.transform.Find(GhostLeaf),contact,modelScale*ghostScale,log,Red,Pink);}catch(Exception ex){log?.Invoke("GHOST_TRAILS stopped; accepted-hit explosion retained: "+ex.Message);}
  }catch{root.SetActive(false);UnityEngine.Object.Destroy(root);throw;}}
/// <summary>
/// Safe to call more than once. It deactivates and destroys every root still alive.
/// </summary>
public void Dispose(){if(disposed)return;disposed=true;foreach(var item in owned){if(item){item.SetActive(false);UnityEngine.Object.Destroy(item);}}owned.Clear();}}
}
