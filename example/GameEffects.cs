// The game's presentation part of the start, played in the stand-in (stubs/): its effect prefabs
// (registered under their asset GUIDs), its sound banks, the camera's listener, and the effects,
// muzzles and sounds its Acolyte states are configured with.
using System;
using System.IO;
using EntityStates.Acolyte;
using EntityStates.Acolyte.Weapon;
using RoR2;
using RoR2.AsyncManagement;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Static holder for the effect prefabs, sound banks and listener camera. Load must run once
    /// before ArmMaterials is read, because art is null until then.
    /// </summary>
    public static class GameEffects
    {
        /// <summary>The muzzle (ChildLocator name) the Acolyte's swings and flashes come from.</summary>
        public const string Muzzle = "MuzzleCenter";

        /// <summary>
        /// The effects bundle. ArmMaterials, Prefab and Leaf all load from it, so it has to stay
        /// loaded.
        /// </summary>
        static AssetBundle art;

        /// <summary>Her arm's materials.</summary>
        public static Material[] ArmMaterials => new[] { art.LoadAsset<Material>("matAcolyteArm"), art.LoadAsset<Material>("mat_BO_ReaperHand") };

        /// <summary>
        /// Loads the bundle and throws if it can't be found. It then declares and loads the sound
        /// banks, adds a listening camera kept across scenes, builds the effect prefabs, and
        /// finally configures the Acolyte states with those prefabs.
        /// </summary>
        public static void Load(string folder)
        {
            art = AssetBundle.LoadFromFile(Path.Combine(folder, "acolyte-effects"));
            if (!art) throw new InvalidOperationException("game effects bundle missing in " + folder);
            Banks();
            GameObject camera = new GameObject("Main Camera");
            UnityEngine.Object.DontDestroyOnLoad(camera);
            camera.AddComponent<AkAudioListener>();

            // An effect prefab registered under its GUID that destroys itself after 0.5 seconds.
            // Its particle leaves live 0.2 to 0.4 seconds, so they end before the prefab does.
            GameObject muzzleFlash = Effect("MuzzleflashBladeSling", "80ca3c96d3948cd4c813dd54cf12c453", 0.5f);
            Leaf(muzzleFlash, "Transform/Ring", "matAcoJavelinRing", 1, 0.3f);
            Leaf(muzzleFlash, "Transform/Sparks", "matAcoJavelinSparks", 12, 0.4f);
            // The HarshGlow leaf also turns on its particle system's light module.
            Leaf(muzzleFlash, "Transform/HarshGlow", "matAcoJavelinRing", 1, 0.2f, light: true);

            // The pod is a plain prefab: it has no EffectComponent and no timer.
            GameObject pod = Prefab("AcolyteSurvivorPod", "6064d5d7e2a526f4b95be8198a70d6e3");
            Leaf(pod, "Base/mdlAcolytePod/SpawnVFX/Transform/Streaks", "matAcoPodStreaks", 20, 1f);
            Leaf(pod, "Base/mdlAcolytePod/SpawnVFX/Transform/Flames", "matAcoPodFlames", 4, 1.2f);

            GameObject armGlow = Effect("AcoReapArmSpawnVFX", "0c0346eff966c4d47814348d792af0ca", 1f);
            Leaf(armGlow, "ParticleTransform/HarshGlow", "matAcoReapGlow", 1, 0.6f, light: true);
            Leaf(armGlow, "ParticleTransform/Streaks_Ps", "matAcoReapStreaks", 6, 0.5f);
            Leaf(armGlow, "ParticleTransform/Flash, White", "matAcoReapGlow", 1, 0.2f);

            GameObject swing = Effect("BladeComboSwingEffect", "5baca40ee564c764d8b33071f2a388d3", 0.6f);
            // The swing effect takes the scale it is spawned with.
            swing.GetComponent<EffectComponent>().applyScale = true;
            Leaf(swing, "Transform/SwingTrailMain", "matAcoSwingTrailMain", 1, 0.3f);
            Leaf(swing, "Transform/SwingTrailSecondary", "matAcoSwingTrailGlow", 1, 0.35f);
            Leaf(swing, "Transform/SwingTrailtertiary", "matAcoSwingTrailGlow", 1, 0.4f);
            Leaf(swing, "Transform/SwingTrailSpikes", "matAcoSwingSpikes", 6, 0.3f);

            GameObject impact = Effect("AcoSacrificeImpactVFX", "dd4addef539fa87488db39e4133a198e", 1.5f);
            Leaf(impact, "ParticleTransform/Stars", "matAcoSacrificeStars", 10, 0.8f);
            Leaf(impact, "ParticleTransform/StreakRings", "matAcoSacrificeRings", 3, 0.5f);
            Leaf(impact, "ParticleTransform/AreaIndicator, Front", "matAcoAreaIndicator", 1, 0.6f);
            // The skull trails draw the skull mesh as particles, with trails drawn in the same
            // material.
            Leaf(impact, "ParticleTransform/SkullTrails", "matAcoSkullTrail", 4, 1.2f, art.LoadAsset<Mesh>("meshSkull"), "matAcoSkullTrail");

            GameObject dashIntro = Effect("BladeDashIntroEffect", "9aeee813f44d10e4f829b92fd9d55908", 0.5f);
            Leaf(dashIntro, "Transform/Burst", "matAcoDashTrail", 8, 0.3f);
            // The dash loop has no timer and its trail particles loop, so it lasts until whatever
            // spawned it removes it.
            GameObject dashLoop = Prefab("BladeDashLoopEffect", "0bb28b8e038e6a44b99c5d978e19652d");
            Leaf(dashLoop, "Transform/Trail", "matAcoDashTrail", 1, 2f, loop: true);
            GameObject hit = Effect("BladeComboHitEffect", "3cd8907b08bc6c349b06e1c03e5edd31", 0.5f);
            Leaf(hit, "Transform/Sparks", "matAcoHitSparks", 6, 0.25f);
            // With no GUID this effect isn't registered and is reached only through the state
            // field configured below.
            GameObject catchSwing = Effect("BladeCatchSwingEffect", null, 0.6f);
            catchSwing.GetComponent<EffectComponent>().applyScale = true;
            Leaf(catchSwing, "Transform/SwingTrailMain", "matAcoSwingTrailMain", 1, 0.35f);
            Leaf(catchSwing, "Transform/BeamParticles, Small", "matAcoSwingTrailGlow", 8, 0.4f);
            GameObject hop = Effect("SprintHopEffect", null, 0.5f);
            Leaf(hop, "Transform/Dust", "matAcoSprintDust", 6, 0.4f);

            // Gives each state its effect prefabs, the muzzle name and the sound events declared
            // in Banks. For example, BladeCombo swings from MuzzleCenter and plays BladeSliceLeft.
            Configure(typeof(BladeCombo), ("swingEffectPrefab", swing), ("swingEffectMuzzleString", Muzzle),
                ("hitEffectPrefab", hit), ("attackSoundString", "Play_Char_Acolyte_BladeSliceLeft"));
            Configure(typeof(BladeJumpStrike), ("hitEffectPrefab", hit), ("attackSoundString", "Play_Char_Acolyte_BladeJumpStrike"));
            Configure(typeof(BladeSprintStrike), ("hopEffectPrefab", hop), ("swingEffectPrefab", swing), ("swingEffectMuzzleString", Muzzle),
                ("hitEffectPrefab", hit), ("attackSoundString", "Play_Char_Acolyte_BladeSprintStrike"));
            Configure(typeof(BladeDash), ("dashLoopingVFX", dashLoop));
            Configure(typeof(BladeCatch), ("swingEffectPrefab", catchSwing), ("swingEffectMuzzleString", Muzzle),
                ("enterSoundString", "Play_Char_Acolyte_BladeCatch_Enter"), ("attackSoundString", "Play_Char_Acolyte_BladeCatch_Slash"));
            Configure(typeof(JavelinCatch), ("attackSoundString", "Play_Char_Acolyte_JavelinCatch_Slash"));
        }

        /// <summary>
        /// The game's sound banks and the events each holds. The game loads its own banks at start;
        /// Acrid's (char_Croco) only with Acrid in the run, which this one is not.
        /// </summary>
        static void Banks()
        {
            // Declares each bank with the events it holds. The Acolyte bank covers every sound
            // string the states are configured with below.
            AkBankManager.DeclareBank("DLC4_Acolyte", "Play_Char_Acolyte_BladeSliceLeft", "Play_Char_Acolyte_BladeJumpStrike",
                "Play_Char_Acolyte_BladeSprintStrike", "Play_Char_Acolyte_Utility_BladeDash", "Play_Char_Acolyte_BladeCatch_Enter",
                "Play_Char_Acolyte_BladeCatch_Slash", "Play_Char_Acolyte_JavelinCatch_Slash", "Play_DLC4_Char_Acolyte_Javelin_Explode",
                "Play_acolyte_Sacrifice_Windup", "Play_acolyte_Sacrifice_Crush");
            AkBankManager.DeclareBank("DLC4_Champions", "Play_Champ_Reaper_Primary_Windup", "Play_Champ_Reaper_Primary_Projectile",
                "Stop_Champ_Reaper_Primary_Projectile", "Play_Champ_Reaper_Primary_Swing");
            AkBankManager.DeclareBank("char_Croco", "Play_acrid_m1_slash", "Play_acrid_m1_hit");
            AkBankManager.DeclareBank("char_Gravekeeper", "Play_gravekeeper_attack2_shoot");
            // Only three of the four declared banks are loaded.
            foreach (string bank in new[] { "DLC4_Acolyte", "DLC4_Champions", "char_Gravekeeper" }) AkBankManager.LoadBank(bank, false, false);
        }

        /// <summary>A prefab of the bundle, kept across scenes and registered under its GUID.</summary>
        static GameObject Prefab(string name, string guid)
        {
            GameObject prefab = art.LoadAsset<GameObject>(name);
            UnityEngine.Object.DontDestroyOnLoad(prefab);
            // A null GUID leaves the prefab unregistered.
            if (guid != null) GameAssets.Register(guid, prefab);
            return prefab;
        }

        /// <summary>An effect prefab: spawned through the EffectManager, gone after its lifetime.</summary>
        static GameObject Effect(string name, string guid, float lifetime)
        {
            // Effects are prefabs that also carry an EffectComponent and a DestroyOnTimer set to
            // their lifetime.
            GameObject prefab = Prefab(name, guid);
            prefab.AddComponent<EffectComponent>();
            prefab.AddComponent<DestroyOnTimer>().duration = lifetime;
            return prefab;
        }

        /// <summary>
        /// A particle system at the path under the prefab (the nodes on the way made as needed): one
        /// burst of count particles living lifetime seconds, drawn with the material (or the mesh),
        /// with a trail, its light module or looping as asked.
        /// </summary>
        static void Leaf(GameObject prefab, string path, string material, short count, float lifetime, Mesh mesh = null, string trail = null,
            bool light = false, bool loop = false)
        {
            // Walks the path one name at a time, reusing existing nodes and creating missing ones.
            // For example, "Transform/Ring" and then "Transform/Sparks" share one Transform node.
            Transform node = prefab.transform;
            foreach (string part in path.Split('/'))
            {
                Transform child = node.Find(part);
                if (!child)
                {
                    child = new GameObject(part).transform;
                    child.SetParent(node, false);
                }
                node = child;
            }
            ParticleSystem system = node.gameObject.AddComponent<ParticleSystem>();
            var main = system.main;
            main.loop = loop;
            main.startLifetime = lifetime;
            main.maxParticles = count;
            var emission = system.emission;
            // No continuous emission; a single burst of count particles at time 0, with
            // maxParticles capped at the same count. For example, the BladeSling sparks emit 12 at
            // once.
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, count) });
            ParticleSystemRenderer renderer = node.gameObject.AddComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = art.LoadAsset<Material>(material);
            // With a mesh, particles are drawn as that mesh instead of billboards.
            if (mesh)
            {
                renderer.renderMode = ParticleSystemRenderMode.Mesh;
                renderer.mesh = mesh;
            }
            // Trails are enabled only when a trail material is named.
            if (trail != null)
            {
                var trails = system.trails;
                trails.enabled = true;
                renderer.trailMaterial = art.LoadAsset<Material>(trail);
            }
            var lights = system.lights;
            // The light module is set either way, so leaves not asked for light have it off.
            lights.enabled = light;
        }

        /// <summary>The configured field values of one of the game's states.</summary>
        static void Configure(Type state, params (string field, object value)[] values)
        {
            // Creates a configuration named after the state's full type name, targeting that type,
            // with one field value per pair; a repeated field name keeps the last value.
            EntityStateConfiguration configuration = ScriptableObject.CreateInstance<EntityStateConfiguration>();
            configuration.name = state.FullName;
            configuration.targetType = state;
            foreach (var (field, value) in values) configuration.fieldValues[field] = value;
        }
    }
}
