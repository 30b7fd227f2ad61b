/*
 * Declares the hidden config entries for the aerial claw finisher and turns their current values
 * into the objects the attack uses. The constructor binds every entry into
 * AcolyteRebalance.SettingsConfig.Hidden. Most go through Bind with a plain min/max range. The
 * gravity, hop and rear-extension entries use nested range classes whose Clamp puts in a default
 * for non-float input and hands bounding to AerialMovement or ClawGeometry. Expansion and Geometry
 * read the entries afresh on every call, so a changed setting applies the next time either is
 * called.
 */
using System;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public sealed class AerialOptions
    {
        /// <summary>
        /// Defaults to KeyboardShortcut.Empty, so no key is bound until the user sets one.
        /// </summary>
        public readonly ConfigEntry<KeyboardShortcut> Toggle;
        /// <summary>
        /// These three multipliers feed Expansion, which Geometry applies after building the boxes;
        /// they do not change the stored box sizes.
        /// </summary>
        public readonly ConfigEntry<float> ReachHorizontal081, ReachDown081, ReachUp081;
        public readonly ConfigEntry<float> Gravity, Hop, Control;
        public readonly ConfigEntry<float> Width, Rear, Front, Below;
        public readonly ConfigEntry<float> RearAbove, FrontAbove, SideOverlap,
                                           CentreWidth, DepthOverlap;
        public readonly ConfigEntry<float> RearExtension;

        /// <summary>
        /// Each entry carries an AcceptableValueRange, so BepInEx clamps loaded and assigned values
        /// into min to max before the code reads them.
        /// </summary>
        private static ConfigEntry<float> Bind(ConfigFile c, string section,
            string key, float value, float min, float max, string description)
        {
            return AcolyteRebalance.SettingsConfig.Hidden.Bind(
                section, key, value,
                new ConfigDescription(description, new AcceptableValueRange<float>
                                                (min, max)));
        }

        public AerialOptions(ConfigFile c)
        {
            ReachHorizontal081 = Bind(c, "ClawReach081", "HorizontalMultiplier",
                2f, 1f, 2f,
                "Experimental X/Z reach multiplier about the shared collision origin. "
                + "Default 2 doubles width, forward and rear reach; does not multiply "
                + "every axis by 2. Three boxes and F7 share these exact values.");
            ReachDown081 = Bind(c, "ClawReach081", "DownwardMultiplier",
                1.25f, 1f, 1.5f,
                "Experimental downward reach multiplier. Default 1.25 limits vertical "
                + "inflation versus uniform 2x (8x volume). Set all three multipliers "
                + "to 1 for v080 collision.");
            ReachUp081 = Bind(c, "ClawReach081", "UpwardMultiplier",
                2f, 1f, 2f,
                "Experimental height above origin; 2 improves contact with targets "
                + "remaining overhead. No enemy repositioning.");
            Toggle = AcolyteRebalance.SettingsConfig.Hidden.Bind(
                "Developer", "HitboxToggle", KeyboardShortcut.Empty,
                "Local-only outlines; always OFF on startup. Change if another mod uses "
                + "F7. Does not cast a skill.");
            // A full ConfigDescription with GravityRange routes out-of-range or non-float values
            // through AerialMovement.BoundGravity instead of the stock clamp; the default is
            // AerialMovement's own constant.
            Gravity = AcolyteRebalance.SettingsConfig.Hidden.Bind(
                "ExperimentalMovement042", "StallGravityMultiplier", AerialMovement.DefaultGravityMultiplier,
                new ConfigDescription(
                "Native gravity multiplier during the original startup hold. Default "
                + "0.1 derives ~0.454 m drop over the existing 0.55 s hold at "
                + "-30 m/s² (~quarter Beetle height). Range .01–1; invalid => .1. Entry "
                + "brakes Y once, then gravity integrates normally. Prior multiplier "
                + "restored at original hop time or interruption. Native zero-G remains "
                + "respected.", new GravityRange()));
            // HopRange takes its bounds and its clamp from AerialMovement, so the range shown in
            // the description and the real limits come from one place.
            Hop = AcolyteRebalance.SettingsConfig.Hidden.Bind(
                "ExperimentalMovement042", "LaunchVerticalSpeedMetresPerSecond", AerialMovement.DefaultHopSpeed,
                new ConfigDescription(
                "v0.4.2 experimental candidate, NOT final balance. Minimum upward motor "
                + "velocity once at original 0.55 s clip time. Default 12 m/s; range "
                + "3–12; invalid => 12. Set 6 to compare baseline strength with partial "
                + "gravity. Old v0.4.1 hop key ignored. Normal gravity resumes at "
                + "launch.", new HopRange()));
            // Range .25 to 1, so air control can be reduced here but never raised above native.
            Control = Bind(c, "AerialMovement", "AirControl", 1f,
                .25f, 1f,
                "Native motor air-control multiplier during this finisher; 1 gives "
                + "full steering. Restored on exit.");
            Width = Bind(c, "ClawReach071", "Width", 5.5f, .5f, 8f,
                          "Metres across horizontal aim: 110% of the verified native 5 m "
                          + "SwingJump width.");
            Rear = Bind(c, "ClawGeometry", "RearReach", 2f, .25f, 6f,
                         "Metres behind origin.");
            Front = Bind(c, "ClawReach071", "FrontReach", 9.75f, .25f, 12f,
                          "Metres in front of the shared core + 0.5 m origin. "
                          + "Body-relative forward edge 10.25 m, about 110% of native "
                          + "SwingJump 9.318 m.");
            Below = Bind(c, "ClawReach071", "BelowOrigin", 8.65f, .25f, 12f,
                          "Downward metres below body core. Default 8.65 m is about "
                          + "110.3% of native SwingJump downward reach from the static "
                          + "native core (7.839 m). See collision report for "
                          + "reference-frame and swept-shape limits.");
            RearAbove = Bind(c, "ClawGeometry", "RearAboveOrigin", .5f, 0f, 4f,
                              "Rear height above origin.");
            FrontAbove = Bind(c, "ClawGeometry", "FrontAboveOrigin", 2f, .25f, 6f,
                               "Front height above origin; clamped at least .25 m "
                               + "taller than rear.");
            SideOverlap = Bind(c, "ClawGeometry042", "SideOverlapFraction", .005f,
                                .001f, .4f,
                                "Each side reaches this fraction of total width past "
                                + "centre. Default gives 1 cm beyond centre at 2 m width. "
                                + "Technical overlap seam, not a dimension inferred from "
                                + "the unavailable sketch.");
            CentreWidth = Bind(c, "ClawGeometry042", "CentreWidthFraction", 1f, .1f, 1f,
                                "Default retains existing lower/rear box width. Split "
                                + "front into left/right without inventing new exterior "
                                + "dimensions. Exact sketch fit unverified.");
            DepthOverlap = Bind(c, "ClawGeometry042", "DepthOverlapMetres", .01f,
                                .001f, 1f,
                                "Technical 1 cm overlap at old front/rear seam. Side "
                                + "boxes begin behind origin; central box ends in front. "
                                + "Clamped within existing reaches.");
            // RearExtensionRange reports 0 to .75 but delegates the real bound to
            // ClawGeometry.BoundRearExtension.
            RearExtension = AcolyteRebalance.SettingsConfig.Hidden.Bind(
                "ClawGeometry043", "RearExtensionMetres", ClawGeometry.DefaultRearExtension,
                new ConfigDescription(
                "Additional reach along negative attack-local Z, from the "
                + "central/lower rear face only. World metres. Default .35; safe "
                + "range 0–.75; 0 restores v0.4.2 geometry. No change to the "
                + "origin, front or side boxes.", new RearExtensionRange()));
        }
        /// <summary>
        /// Built fresh from the current multipliers on every call; setting all three to 1 is the
        /// neutral case the entry descriptions refer to.
        /// </summary>
        public ClawExpansion Expansion()
        {
            return new ClawExpansion(ReachHorizontal081.Value,
                                     ReachDown081.Value, ReachUp081.Value);
        }
        public ClawGeometry Geometry()
        {
            // FrontAbove is lifted to at least RearAbove + .25 here, not in the entry, so the
            // stored value stays as typed. Example: RearAbove .5 and FrontAbove .6 give the
            // geometry .75. The finished box set then goes through Expanded with the reach
            // multipliers.
            return new ClawGeometry(
                Width.Value, Rear.Value, Front.Value, Below.Value, RearAbove.Value,
                Mathf.Max(FrontAbove.Value, RearAbove.Value + .25f),
                SideOverlap.Value, CentreWidth.Value, DepthOverlap.Value,
                RearExtension.Value).Expanded(Expansion());
        }
        /// <summary>
        /// The base constructor supplies the hop bounds that BepInEx displays; overriding Clamp
        /// replaces the stock clamping for this entry.
        /// </summary>
        private sealed class HopRange : AcceptableValueRange<float>
        {
            public HopRange() : base(AerialMovement.MinimumHopSpeed, AerialMovement.MaximumHopSpeed) { }
            public override object Clamp(object value)
            {
                // A non-float value becomes DefaultHopSpeed before bounding, so Clamp always
                // returns a float within AerialMovement's rule.
                float speed = value is float ? (float)value : AerialMovement.DefaultHopSpeed;
                return AerialMovement.BoundHopSpeed(speed);
            }
        }
        private sealed class GravityRange : AcceptableValueRange<float>
        {
            public GravityRange() : base(.01f, 1f) { }
            public override object Clamp(object value)
            {
                // Same pattern as HopRange: non-float input falls back to the default multiplier,
                // then AerialMovement.BoundGravity decides the result.
                float multiplier = value is float ? (float)value : AerialMovement.DefaultGravityMultiplier;
                return AerialMovement.BoundGravity(multiplier);
            }
        }

        private sealed class RearExtensionRange : AcceptableValueRange<float>
        {
            public RearExtensionRange() : base(0f, .75f) { }
            public override object Clamp(object value)
            {
                // Non-float input falls back to ClawGeometry.DefaultRearExtension before
                // ClawGeometry.BoundRearExtension bounds it.
                float metres = value is float ? (float)value
                               : ClawGeometry.DefaultRearExtension;
                return ClawGeometry.BoundRearExtension(metres);
            }
        }
    }
}
