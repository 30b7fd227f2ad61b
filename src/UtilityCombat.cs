/*
 * Builds hitboxes and overlap attacks for one use of the Acolyte utility, then fires them frame by
 * frame. The constructor makes a root object under the owner at its feet, facing the flattened
 * aim. For the Jump kind it makes one catch attack; for the other kinds it makes a stab attack
 * followed by a sweep attack. Tick is then called with the elapsed time, and UtilityFrames decides
 * which attacks are live. Each attack's Pull callback rewrites push directions toward a point
 * ahead of the owner. Hits and Layout are readable afterwards, and Dispose removes every created
 * object.
 */
using RoR2;
using EntityStates;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AcolyteAnimationTest {
  public sealed class UtilityCombat : IDisposable {
    private readonly CharacterBody owner;
    private readonly UtilityTuning tuning;
    private readonly GameObject hitboxRoot;
    private readonly OverlapAttack[] attacks;
    /// <summary>
    /// One counter per attack, counting the Fire calls that hit something, not the targets; its
    /// length is 1 for Jump and 2 otherwise.
    /// </summary>
    public readonly int[] Hits;
    private readonly UtilityFrames frames;
    public int StabHits => Hits.Length > 0 ? Hits[0] : 0;
    public int SweepHits => Hits.Length > 1 ? Hits[1] : 0;
    public string Layout { get; private set; }
    private readonly Vector3 forward;
    private readonly float pullForward, pullHeight, upward, large, follow;
    private readonly Action<string> log;
    private bool stockGiven;
    // `hitList` is scratch space reused every frame; `Hits` is the swing total.
    private readonly List<HurtBox> hitList = new List<HurtBox>();

    public UtilityCombat(CharacterBody owner, UtilityTuning tuning, Vector3 aim,
                         float visualForward, float damageCoefficient, float pullForward,
                         float pullHeight, float areaScale, float dashHitboxMultiplier,
                         Action<string> log, float upward = UtilityKnockback.DefaultUpward, float large = UtilityKnockback.DefaultLarge,
                         float stabLength = UtilityKnockback.DefaultStabLength, UtilityKind kind = UtilityKind.Sprint,
                         float catchScale = UtilityJump.DefaultHitboxScale, float follow = UtilityJump.DefaultFollow,
                         float firstStrikeCoefficient = float.NaN) {
      this.owner = owner;
      this.tuning = tuning;
      this.log = log;
      // Flatten the aim so the hitboxes stay level; a nearly vertical aim (squared length under
      // 0.0001) falls back to the body's facing.
      forward = Vector3.ProjectOnPlane(aim, Vector3.up);
      if (forward.sqrMagnitude < 0.0001f)
        forward = owner.characterDirection ? owner.characterDirection.forward : owner.transform.forward;
      forward = Vector3.ProjectOnPlane(forward, Vector3.up).normalized;
      this.pullForward = Mathf.Max(0f, pullForward);
      this.upward = UtilityKnockback.Upward(upward);
      this.large = large;
      this.follow = follow;
      // A pullHeight of zero or less means "use the tuning", floored at 0.5 m.
      this.pullHeight = pullHeight > 0f ? pullHeight : Mathf.Max(0.5f, tuning.JumpKnockbackHeight);
      // NaN becomes 1, then the scale is clamped into 0.5 to 3, so 5 becomes 3.
      areaScale = Mathf.Clamp(float.IsNaN(areaScale) ? 1f : areaScale, 0.5f, 3f);
      frames = UtilityFrames.For(kind);

      hitboxRoot = new GameObject("Acolyte " + kind + " Utility hitboxes");
      // If any step below throws, the root and whatever was already built under it are destroyed
      // before rethrowing, so nothing half-built stays on the owner.
      try {
      hitboxRoot.transform.SetParent(owner.transform, false);
      hitboxRoot.transform.SetPositionAndRotation(owner.footPosition,
        Quaternion.LookRotation(forward, Vector3.up));
      Transform model = owner.modelLocator ? owner.modelLocator.modelTransform : null;
      float modelScale = model ? Mathf.Abs(model.lossyScale.x) : 1f;
      if (modelScale < 0.001f || float.IsNaN(modelScale)) modelScale = 1f;
      float bodyHeight = Mathf.Max(0.5f, owner.corePosition.y - owner.footPosition.y);
      float dmg = Mathf.Max(0f, damageCoefficient) * owner.damage;
      if (kind == UtilityKind.Jump) {
        // Same rule as areaScale, with the range 0.5 to 10 and the jump default in place of NaN.
        catchScale = Mathf.Clamp(float.IsNaN(catchScale) ? UtilityJump.DefaultHitboxScale : catchScale, 0.5f, 10f);
        var catchBoxes = new List<Transform>();
        var catchGroup = FindNativeGroup(model, tuning.CatchHitBoxGroup);
        if (catchGroup != null && catchGroup.hitBoxes != null)
          foreach (var box in catchGroup.hitBoxes) {
            if (!box) continue;
            var boxTransform = box.transform;
            // The native box is re-expressed relative to the model's pivot and rotation, with the
            // model's scale applied so the offset is in world units, then rebuilt under the flat
            // root.
            var offset = model.InverseTransformPoint(boxTransform.position);
            offset.Scale(model.lossyScale);
            var rotation = Quaternion.Inverse(model.rotation) * boxTransform.rotation;
            var size = boxTransform.lossyScale * catchScale;
            if (!Plugin.Classic202) {
              var offsetUp = rotation * Vector3.up;
              // Outside Classic202 the box is grown downward along its own up axis, and its centre
              // is lifted so the grown box sits where the rules place it.
              NoGraceRules.ReachDown(0f, size.y, NoGraceRules.VortexReachDown, out var lift, out var grown);
              offset += offsetUp * lift;
              size.y = grown;
            }
            catchBoxes.Add(Box(offset, rotation, size));
          }
        if (catchBoxes.Count == 0) {
          // The fallback box sits one body-height up and 1 m ahead, 3 m per side times the catch
          // scale.
          catchBoxes.Add(Box(new Vector3(0f, bodyHeight, 1f), Quaternion.identity, Vector3.one * 3f * catchScale));
          if (log != null)
            log("UTILITY Blade Sling catch hitbox '" + tuning.CatchHitBoxGroup +
                "' not found; using a " + (3f * catchScale).ToString() + " m fallback box");
        }
        // Jump uses a single attack, so only attack index 0 exists for UtilityFrames and Hits.
        attacks = new[] {
          Attack(Group("Jump utility (catch hitbox x" + catchScale.ToString() + ")",
            catchBoxes.ToArray()), dmg)
        };
        Hits = new int[1];
        var first = catchBoxes[0].localScale;
        Layout = "jump catchBoxes=" + catchBoxes.Count + " first=" + first.x.ToString("0.0") + "x" +
                 first.y.ToString("0.0") + "x" + first.z.ToString("0.0") +
                 "m pullTo=" + this.pullForward + "m ahead/" + this.pullHeight +
                 "m rise upward=x" + this.upward + " follow=x" + follow + " largeEnemies=x" + large +
                 " damage=" + dmg;
        // Jump stops here, so no stab or sweep is built.
        return;
      }
      var bodyCapsule = owner.GetComponent<CapsuleCollider>();
      // Without a capsule the body is taken as 0.6 m radius and 2 m wide; radius is floored at
      // 0.3.
      float bodyRadius = bodyCapsule ? Mathf.Max(0.3f, bodyCapsule.radius) : 0.6f;
      float bodyWidth = bodyCapsule ? Mathf.Max(bodyRadius * 2f, bodyCapsule.height) : 2f;
      var scale = PopMath.BoundDashHitbox(dashHitboxMultiplier);
      float radius = bodyRadius * scale;
      float width = Mathf.Max(radius * 2f, bodyWidth * scale);
      // The blade tip's forward reach from the model root, scaled by model and area scale and
      // pushed out by the visual offset.
      float nativeTip = (UtilityGeometry.StabTipZ - UtilityGeometry.Root[2]) * modelScale * areaScale + visualForward;
      // The stab starts one body radius behind the feet, so enemies touching the back of the body
      // are still caught.
      float back = -bodyRadius;
      float tip = UtilityKnockback.StabTip(back, nativeTip, stabLength);
      float stabHeight = bodyHeight, stabThickness = width;
      // Replaces the plain height and thickness with the no-grace versions that reach further
      // down.
      NoGraceRules.ReachDown(bodyHeight, width, NoGraceRules.LungeStabReachDown, out stabHeight, out stabThickness);
      var stab = Group("Stab (hitbox 1)", new[] {
        Box(new Vector3(0f, stabHeight, (back + tip) / 2f), Quaternion.identity,
          new Vector3(radius * 2f, stabThickness, tip - back) * (Plugin.Classic202 ? 1f : NoGraceRules.LungeStabSize))
      });
      var boxes = new List<Transform>();
      float sweepWidth = 0f;
      var jumpGroup = FindNativeGroup(model, tuning.JumpHitBoxGroup);
      if (jumpGroup != null && jumpGroup.hitBoxes != null)
        foreach (var box in jumpGroup.hitBoxes) {
          if (!box) continue;
          var boxTransform = box.transform;
          var offset = model.InverseTransformPoint(boxTransform.position);
          offset.Scale(model.lossyScale);
          boxes.Add(Box(offset,
            Quaternion.Inverse(model.rotation) * boxTransform.rotation,
            boxTransform.lossyScale));
          // The widest native box sets the width of every sweep box built below.
          sweepWidth = Mathf.Max(sweepWidth, boxTransform.lossyScale.x);
        }
      if (boxes.Count == 0) {
        sweepWidth = 6f;
        boxes.Add(Box(new Vector3(0f, bodyHeight + 1f, 2.5f), Quaternion.identity,
          new Vector3(6f, 6f, 6f)));
        if (log != null)
          log("UTILITY Jump Quickstrike hitbox '" + tuning.JumpHitBoxGroup +
              "' not found; using a 6 m fallback box");
      }
      var grips = UtilityGeometry.SweepGrip;
      var tips = UtilityGeometry.SweepTip;
      // Samples the sword path at nine evenly spaced points. With five grip points, i = 3 gives f
      // = 1.5, so it uses segment 1 at u = 0.5.
      for (int i = 0; i <= 8; i++) {
        float f = i * (grips.Length - 1f) / 8f;
        int seg = Mathf.Min(grips.Length - 2, (int)f);
        float u = f - seg;
        // the box spans the sword: grip to tip, in its local frame
        var low = Lerp(grips[seg], grips[seg + 1], u, modelScale * areaScale);
        var high = Lerp(tips[seg], tips[seg + 1], u, modelScale * areaScale);
        low.z += visualForward;
        high.z += visualForward;
        // The next sample's tip gives how far the blade travels, which sets the box depth; at i =
        // 8 it clamps to the last tip, so span falls to its 1 m floor.
        float later = Mathf.Min(grips.Length - 1f, f + (grips.Length - 1f) / 8f);
        int ls = Mathf.Min(grips.Length - 2, (int)later);
        float lu = later - ls;
        var reach = Lerp(tips[ls], tips[ls + 1], lu, modelScale * areaScale);
        reach.z += visualForward;
        var arm = high - low;
        // Skip samples where grip and tip coincide, since they have no direction to orient a box.
        if (arm.sqrMagnitude < 0.0001f) continue;
        float span = Mathf.Max(1f, (reach - high).magnitude * 1.2f);
        // The box's local Y runs along the blade, from grip to tip, with 10% extra length. Its
        // forward axis is perpendicular to the blade and to the model's right; when the blade lies
        // along right, plain forward is used.
        boxes.Add(Box((low + high) * 0.5f,
          Quaternion.LookRotation(Vector3.Cross(Vector3.right, arm.normalized).sqrMagnitude > 0.0001f
            ? Vector3.Cross(Vector3.right, arm.normalized) : Vector3.forward, arm.normalized),
          new Vector3(sweepWidth, arm.magnitude * 1.1f, span)));
      }
      // NaN keeps the stab at the normal damage; otherwise the stab gets its own coefficient.
      float firstDamage = float.IsNaN(firstStrikeCoefficient)
        ? dmg : Mathf.Max(0f, firstStrikeCoefficient) * owner.damage;
      var sweep = Group("Sweep (hitboxes 2+3)", boxes.ToArray());
      // Order matters: index 0 is the stab, which Tick treats as the first strike, and index 1 is
      // the sweep.
      attacks = new[] { Attack(stab, firstDamage), Attack(sweep, dmg) };
      Hits = new int[2];
      // Only a log-friendly summary of the geometry and knockback settings; nothing reads it back.
      Layout = "stab=" + (radius * 2f).ToString("0.0") + "x" + width.ToString("0.0") + "x" +
        (tip - back).ToString("0.0") + "m sweepBoxes=" + boxes.Count +
        " jumpBoxWidth=" + sweepWidth.ToString("0.0") + " modelScale=" + modelScale.ToString("0.00") +
        " pullTo=" + this.pullForward + "m ahead/" + this.pullHeight + "m up upward=x" + this.upward +
        " largeEnemies=x" + large + " damage=" + dmg;
      } catch {
        Dispose();
        throw;
      }
    }

    /// <summary>
    /// Interpolates two path points after UtilityGeometry.Relative rebases them, then multiplies by
    /// s.
    /// </summary>
    private static Vector3 Lerp(float[] a, float[] b, float f, float s) {
      var p = UtilityGeometry.Relative(a); var q = UtilityGeometry.Relative(b);
      return new Vector3(Mathf.Lerp(p[0], q[0], f), Mathf.Lerp(p[1], q[1], f), Mathf.Lerp(p[2], q[2], f)) * s;
    }

    /// <summary>
    /// The model's own HitBoxGroups are checked first, then children, inactive ones included; the
    /// first name match wins. It returns null with no model or an empty name.
    /// </summary>
    private static HitBoxGroup FindNativeGroup(Transform model, string name) {
      if (!model || string.IsNullOrEmpty(name)) return null;
      foreach (var component in model.GetComponents<HitBoxGroup>())
        if (component.groupName == name) return component;
      foreach (var component in model.GetComponentsInChildren<HitBoxGroup>(true))
        if (component.groupName == name) return component;
      return null;
    }

    /// <summary>
    /// Each box is a child of the root carrying a HitBox, and its local scale is the box size.
    /// </summary>
    private Transform Box(Vector3 localPosition, Quaternion localRotation, Vector3 size) {
      var boxObject = new GameObject("box");
      boxObject.transform.SetParent(hitboxRoot.transform, false);
      boxObject.transform.localPosition = localPosition;
      boxObject.transform.localRotation = localRotation;
      boxObject.transform.localScale = size;
      boxObject.AddComponent<HitBox>();
      return boxObject.transform;
    }

    /// <summary>
    /// The transforms must come from Box, since each one's HitBox component is what the group
    /// stores.
    /// </summary>
    private HitBoxGroup Group(string name, Transform[] boxes) {
      var o = new GameObject(name);
      o.transform.SetParent(hitboxRoot.transform, false);
      var group = o.AddComponent<HitBoxGroup>();
      group.groupName = name;
      var hit = new HitBox[boxes.Length];
      for (int i = 0; i < boxes.Length; i++) hit[i] = boxes[i].GetComponent<HitBox>();
      group.hitBoxes = hit;
      return group;
    }

    private OverlapAttack Attack(HitBoxGroup group, float damage) {
      // The crit roll happens once here, so every hit of this attack shares it.
      var attack = new OverlapAttack {
        attacker = owner.gameObject, inflictor = owner.gameObject,
        damage = damage, damageColorIndex = DamageColorIndex.Default,
        forceVector = Vector3.zero, hitBoxGroup = group,
        hitEffectPrefab = tuning.HitEffect, isCrit = owner.RollCrit()
      };
      attack.procChainMask = new ProcChainMask();
      attack.pushAwayForce = 1f;
      attack.procCoefficient = Plugin.Classic202 ? tuning.ProcCoefficient : 1f;
      // Bodies without a team component attack as the player team.
      attack.teamIndex = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.Player;
      attack.damageType = new DamageTypeCombo(
        Plugin.Classic202 ? DamageType.Generic : DamageType.Stun1s,
        (DamageTypeExtended)256, DamageSource.Utility);
      attack.physForceFlags = (PhysForceFlags)(15 | (tuning.RespectKnockupImmune ? 32 : 0));
      // Push directions are rewritten by Pull before the force is applied.
      attack.modifyOutgoingOverlapInfoCallback = Pull;
      return attack;
    }

    /// <summary>
    /// Pull target: pullForward metres ahead of the owner's feet along the flat aim, plus
    /// pullHeight up.
    /// </summary>
    private void Pull(List<OverlapAttack.OverlapInfo> infos) {
      if (!owner) return;
      var target = owner.footPosition + forward * pullForward + Vector3.up * pullHeight;
      float gravity = -Physics.gravity.y;
      for (int j = 0; j < infos.Count; j++) {
        var info = infos[j];
        // Entries without a body are left untouched.
        var hit = info.hurtBox && info.hurtBox.healthComponent ? info.hurtBox.healthComponent.body : null;
        if (hit) {
        var scale = UtilityKnockback.Overall(hit.isBoss, hit.isChampion,
          hit.hullClassification != HullClassification.Human, large);
        // A zero or negative size multiplier cancels knockback for that target entirely.
        if (scale <= 0f) {
          info.pushDirection = Vector3.zero;
          infos[j] = info;
          continue;
        }
        var to = target - hit.footPosition;
        if (frames.Kind == UtilityKind.Jump) {
          var motor = hit.characterMotor;
          // Targets with no motor, flying, or without gravity are treated as flyers by the launch
          // maths.
          bool flyer = !motor || motor.isFlying || !motor.useGravity;
          var ownerVelocity = owner.characterMotor ? owner.characterMotor.velocity : Vector3.zero;
          // Jump aims at ground level ahead of the owner and passes pullHeight separately, so the
          // arc peaks at that height instead of landing there. It also carries the owner's
          // horizontal velocity times follow, so caught targets keep up.
          var launchTo = owner.footPosition + forward * pullForward - hit.footPosition;
          UtilityFollow.Launch(launchTo.x, launchTo.y, launchTo.z,
            gravity, pullHeight, ownerVelocity.x, ownerVelocity.z, follow, flyer,
            out float jx, out float jy, out float jz);
          info.pushDirection = new Vector3(jx, jy * upward, jz) * scale;
        } else {
          UtilityPull.Launch(to.x, to.y, to.z, gravity,
            out float lx, out float ly, out float lz);
          // The vertical part alone is scaled by upward, and then the whole vector is scaled by
          // the size multiplier.
          info.pushDirection = new Vector3(lx, ly * upward, lz) * scale;
        }
        // info is a local copy, so the edit only takes effect once it is stored back.
        infos[j] = info;
        }
      }
    }

    public bool FirstStrikeHit { get; private set; }

    /// <summary>
    /// t is the time since the swing began; an attack fires only while UtilityFrames marks its
    /// index active at t.
    /// </summary>
    public void Tick(float t) {
      if (!owner) return;
      for (int i = 0; i < attacks.Length; i++) {
        if (!frames.Active(i, t)) continue;
        // Cleared before each Fire so the list holds only the targets from this call.
        hitList.Clear();
        if (!attacks[i].Fire(hitList)) continue;
        Hits[i]++;
        if (frames.Kind == UtilityKind.Sprint) Hop();
        foreach (var hurt in hitList) {
          var body = hurt && hurt.healthComponent ? hurt.healthComponent.body : null;
          if (body) NoGrace.Apply(body);
        }
        // The M1 stock is granted at most once per instance, on the first hit, and only while
        // NoGrace is enabled.
        if (!stockGiven && hitList.Count > 0 && NoGrace.Enabled) {
          stockGiven = true;
          if (NoGrace.GiveStock(owner.skillLocator ? owner.skillLocator.primary : null))
            log?.Invoke("NO_GRACE " + frames.Kind + " hit: +1 M1 stock");
        }
        // Set only by the stab of the Sprint kind, and never cleared.
        if (i == 0 && frames.Kind == UtilityKind.Sprint && hitList.Count > 0) FirstStrikeHit = true;
      }
    }

    private void Hop() {
      var motor = owner.characterMotor;
      if (!motor || tuning.HitHop <= 0f) return;
      // Briefly unground the motor so the upward velocity is not cancelled by ground snapping.
      motor.Motor.ForceUnground(0.1f);
      // Vertical speed is raised to at least HitHop and never lowered.
      motor.velocity = new Vector3(motor.velocity.x,
        Mathf.Max(motor.velocity.y, tuning.HitHop), motor.velocity.z);
    }

    /// <summary>
    /// Destroying the root also removes every box and group created under it.
    /// </summary>
    public void Dispose() { if (hitboxRoot) GameObject.Destroy(hitboxRoot); }
  }
}
