/*
 * Holds the sound event names and effect asset references the dash uses. The flurry and
 * presentation code play sounds through these constants and turn effect references into prefabs
 * through Get, checking the result for null before they spawn anything.
 */
using RoR2.AsyncManagement;
using UnityEngine;

namespace AcolyteAnimationTest
{
    public sealed class DashAssets
    {
        public const string StartupSound = "Play_Champ_Reaper_Primary_Windup";
        public const string DashSound = "Play_Char_Acolyte_Utility_BladeDash";
        public const string PopHarvesterSound = "Play_gravekeeper_attack2_shoot";
        public const string PopSacrificeSound = "Play_acolyte_Sacrifice_Crush";
        public const string SlashSound = "Play_Char_Acolyte_BladeSliceLeft";
        public const string FinalHitSound = "Play_acrid_m1_hit";
        public const string AcridBank = "char_Croco";

        /// <summary>
        /// Relies on the explicit conversion defined by EntityStateGameObject. Callers treat a null
        /// result as "effect not available" and skip spawning.
        /// </summary>
        public static GameObject Get(EntityStateGameObject reference)
        {
            return (GameObject)reference;
        }

        /// <summary>
        /// Readonly instance fields, so each DashAssets object carries its own set of references
        /// and the key strings are never changed after construction.
        /// </summary>
        public readonly EntityStateGameObject Startup = new EntityStateGameObject("80ca3c96d3948cd4c813dd54cf12c453");
        public readonly EntityStateGameObject DashIntro = new EntityStateGameObject("9aeee813f44d10e4f829b92fd9d55908");
        public readonly EntityStateGameObject DashLoop = new EntityStateGameObject("0bb28b8e038e6a44b99c5d978e19652d");
        public readonly EntityStateGameObject M1Hit = new EntityStateGameObject("3cd8907b08bc6c349b06e1c03e5edd31");
        public readonly EntityStateGameObject M1Swing = new EntityStateGameObject("5baca40ee564c764d8b33071f2a388d3");
    }
}
