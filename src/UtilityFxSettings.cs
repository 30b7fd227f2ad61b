using RoR2;
using RoR2.Projectile;
using UnityEngine;
using EntityStates;

namespace AcolyteAnimationTest {
  /// <summary>
  /// Mutable settings; a new instance starts with these defaults.
  /// </summary>
  public sealed class UtilityFxSettings {
    public float SlashTilt = 0f, VortexScale = 1.75f;
    public float BodyWidth = 0.3f, BodyLength = 0.15f;
    public float SlashSpin = 90f;
    public float SlashHeight = 0.6f;
    public float StabSlash = 0.5f;
    public bool JavelinSounds = true;
  }
}
