/*
 * Mutable holder for the utility's visual effect settings: slash tilt, spin, height and stab,
 * vortex scale and body size. Each starts at its UtilityFxScale default, and a flag turns javelin
 * sounds on or off.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using EntityStates;

namespace AcolyteAnimationTest {
  public sealed class UtilityFxSettings {
    public float SlashTilt = UtilityFxScale.DefaultSlashTilt, VortexScale = UtilityFxScale.DefaultVortex;
    public float BodyWidth = UtilityFxScale.DefaultBodyWidth, BodyLength = UtilityFxScale.DefaultBodyLength;
    public float SlashSpin = UtilityFxScale.DefaultSlashSpin;
    public float SlashHeight = UtilityFxScale.DefaultSlashHeight;
    public float StabSlash = UtilityFxScale.DefaultStabSlash;
    public bool JavelinSounds = true;
  }
}
