/*
 * Creates two non-stacking brand buffs and, on the server, gives them to Acolyte bodies according
 * to how long each stayed in Anima Harvester form. ServerTick walks every character body. While a
 * body is a harvester, its entry time sits in the shared entered dictionary and the pink or red
 * buff is shown live. On the first tick after it leaves, the elapsed time picks a stage that
 * becomes a timed buff. Create must run before ServerTick applies anything, and StageFor holds the
 * timing rule.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace AcolyteAnimationTest
{
    public static class Brand
    {
        /// <summary>
        /// Red is reached this many seconds before the full litany ends, so leaving slightly early
        /// still counts as a full stay.
        /// </summary>
        public const float ExitTolerance = .5f;
        public static readonly Color PinkColor = new Color(1, .45f, .7f);
        public static readonly Color RedColor = new Color(1, .12f, .08f);
        public static BuffDef PinkBuff, RedBuff;
        static bool iconsSet;
        /// <summary>
        /// Fixed-time entry stamp for each body currently in harvester form; having a key is what
        /// marks a body as inside.
        /// </summary>
        static readonly Dictionary<CharacterBody, float> entered =
            new Dictionary<CharacterBody, float>();

        /// <summary>
        /// Also hands both buffs to BrandMoveSpeedPatch, so ServerTick and that patch refer to the
        /// same definitions.
        /// </summary>
        public static BuffDef[] Create()
        {
            PinkBuff = Make("Reap what you sow (pink)", PinkColor);
            RedBuff = Make("Reap what you sow", RedColor);
            AcolyteRebalance.BrandMoveSpeedPatch.PinkBuff = PinkBuff;
            AcolyteRebalance.BrandMoveSpeedPatch.RedBuff = RedBuff;
            return new[] { PinkBuff, RedBuff };
        }
        static BuffDef Make(string name, Color color)
        {
            var b = ScriptableObject.CreateInstance<BuffDef>();
            b.name = name;
            b.buffColor = color;
            b.canStack = false;
            b.isDebuff = false;
            b.isCooldown = false;
            b.isHidden = false;
            return b;
        }
        /// <summary>
        /// If SoulBranded or its sprite is not available yet, it returns without setting iconsSet,
        /// so the next tick tries again. After a success or an exception it never retries. An icon
        /// already on a buff is kept.
        /// </summary>
        public static void EnsureIcons()
        {
            if (iconsSet)
            {
                return;
            }
            try
            {
                var source = DLC4Content.Buffs.SoulBranded;
                if (!source || !source.iconSprite)
                {
                    return;
                }
                if (PinkBuff && !PinkBuff.iconSprite)
                {
                    PinkBuff.iconSprite = source.iconSprite;
                }
                if (RedBuff && !RedBuff.iconSprite)
                {
                    RedBuff.iconSprite = source.iconSprite;
                }
                iconsSet = true;
            }
            catch
            {
                // Keep the gameplay tick alive; a failed icon binding is not retried.
                iconsSet = true;
            }
        }
        public static bool Pink(CharacterBody b)
        {
            return PinkBuff && b && b.HasBuff(PinkBuff);
        }
        public static bool Red(CharacterBody b) { return RedBuff && b && b.HasBuff(RedBuff); }
        // 0 none, 1 Pink, 2 Red.
        public static int StageFor(float seconds, float litany)
        {
            if (float.IsNaN(seconds) || litany <= 0f)
            {
                return 0;
            }
            return seconds >= litany - ExitTolerance ? 2
                   : seconds >= litany * .5f ? 1 : 0;
        }
        /// <summary>
        /// Clears timed stacks first, then removes plain stacks one at a time, capped at 16
        /// removals so the loop ends even if HasBuff keeps reporting the buff.
        /// </summary>
        static void Remove(CharacterBody b, BuffDef d)
        {
            if (!d)
            {
                return;
            }
            b.ClearTimedBuffs(d);
            for (int i = 0; i < 16 && b.HasBuff(d); i++)
            {
                b.RemoveBuff(d);
            }
        }
        static void ClearAll(CharacterBody b) { Remove(b, PinkBuff); Remove(b, RedBuff); }
        /// <summary>
        /// Adds only what is missing, so calling it every tick changes nothing once the stage is
        /// shown; going to red drops pink first, so this path never shows both at once.
        /// </summary>
        static void Show(CharacterBody b, int stage)
        {
            if (stage == 1 && !b.HasBuff(PinkBuff))
            {
                b.AddBuff(PinkBuff);
            }
            if (stage == 2 && !b.HasBuff(RedBuff))
            {
                Remove(b, PinkBuff);
                b.AddBuff(RedBuff);
            }
        }
        public static void ServerTick(Action<string> log)
        {
            // Off the server, tracking is dropped and no buffs are touched.
            if (!NetworkServer.active)
            {
                entered.Clear();
                return;
            }
            if (!PinkBuff || !RedBuff)
            {
                return;
            }
            EnsureIcons();
            float litany = AcolyteRebalance.Settings.LitanyDuration;
            foreach (var b in CharacterBody.readOnlyInstancesList)
            {
                if (!b || !AcolyteRebalance.Plugin.IsAcolyteBody(b))
                {
                    continue;
                }
                if (AcolyteRebalance.HarvesterBalance.IsHarvester(b))
                {
                    float entry;
                    // First harvester tick for this body: stamp the time and clear any brand
                    // carried over, so a new stay starts from stage 0.
                    if (!entered.TryGetValue(b, out entry))
                    {
                        entered[b] = Time.fixedTime;
                        ClearAll(b);
                        if (log != null)
                        {
                            log("BRAND reset: " + b.GetDisplayName() + " entered Anima Harvester");
                        }
                    }
                    else
                    {
                        // Shows the stage reached so far, so pink and then red appear while the
                        // body is still in harvester form.
                        Show(b, StageFor(Time.fixedTime - entry, litany));
                    }
                    continue;
                }
                float start;
                // A non-harvester body without an entry was never tracked and is skipped.
                if (!entered.TryGetValue(b, out start))
                {
                    continue;
                }
                // Removing the entry before converting makes the exit run once per stay. Example
                // with litany 4: a 3.6 s stay gives a red buff for RedBrandDuration, while a 1.5 s
                // stay only clears the live buff.
                entered.Remove(b);
                float seconds = Time.fixedTime - start;
                int stage = StageFor(seconds, litany);
                ClearAll(b);
                if (stage == 2)
                {
                    b.AddTimedBuff(RedBuff, AcolyteRebalance.Settings.RedBrandDuration);
                }
                else if (stage == 1)
                {
                    b.AddTimedBuff(PinkBuff, AcolyteRebalance.Settings.PinkBrandDuration);
                }
                if (log != null)
                {
                    log("BRAND left Anima Harvester after " + seconds.ToString("0.00") + "s stage="
                        + stage);
                }
            }
            // Destroyed bodies are pruned here; they go into a separate list first because the
            // dictionary cannot change while its keys are being enumerated.
            if (entered.Count > 0)
            {
                List<CharacterBody> dead = null;
                foreach (var b in entered.Keys)
                {
                    if (!b)
                    {
                        (dead = dead ?? new List<CharacterBody>()).Add(b);
                    }
                }
                if (dead != null)
                {
                    foreach (var b in dead)
                    {
                        entered.Remove(b);
                    }
                }
            }
        }
        public static void Clear() { entered.Clear(); }
    }
}
