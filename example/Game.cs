// The game's part of the start, played in the stand-in (stubs/): its content, a run with one local
// player, and the bodies a scenario spawns, built as the game's prefabs would be.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using EntityStates;
using EntityStates.Acolyte;
using EntityStates.Acolyte.Weapon;
using KinematicCharacterController;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Networking;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace Example
{
    /// <summary>
    /// Builds the Acolyte's content and a one-player run, then spawns and drives bodies for a
    /// scenario. LoadContent must run before any spawn, because it fills the skill table and the
    /// local user that SpawnAcolyte reads.
    /// </summary>
    public sealed class Game
    {
        /// <summary>
        /// Pairs a spawned body with its master object. The spawn methods return it, and every
        /// other public method takes it as its target.
        /// </summary>
        public sealed class Body
        {
            public CharacterBody body;
            public GameObject master;
        }

        /// <summary>
        /// Hurt boxes go on this layer. Each body's kinematic motor leaves the layer out of its
        /// collidable mask, so a body's own hurt box never blocks its movement.
        /// </summary>
        const int EntityPreciseLayer = 13;
        const int BodyLayer = 14;
        /// <summary>
        /// Bundle of the model assets: the soul body, the effects, meshes, avatar and animator
        /// controller. Bola, Model and SpawnAcolyte load from it, so it must stay loaded while
        /// bodies are built.
        /// </summary>
        readonly AssetBundle model;
        /// <summary>
        /// Skill definitions keyed by short name, filled by Skill during LoadContent. SpawnAcolyte
        /// reads them through the indexer, so a spawn before LoadContent throws
        /// KeyNotFoundException, while ChooseSkill and DescribeSkill throw "no skill".
        /// </summary>
        readonly Dictionary<string, SkillDef> skills = new Dictionary<string, SkillDef>();
        /// <summary>
        /// The single local player. SpawnAcolyte caches the local body on it, and PushInput feeds
        /// that cached body.
        /// </summary>
        LocalUser user;
        GameObject run;

        /// <summary>
        /// Loads the model bundle, then the effects from the same folder. It throws when the model
        /// bundle can't be loaded, and GameEffects.Load does the same for its own bundle.
        /// </summary>
        public Game(string folder)
        {
            model = AssetBundle.LoadFromFile(Path.Combine(folder, "acolyte-model"));
            if (!model) throw new InvalidOperationException("game model bundle missing in " + folder);
            // Loading effects here means the state configurations and the arm materials used by
            // Model exist before LoadContent or any spawn runs.
            GameEffects.Load(folder);
        }

        /// <summary>The game's content: skills, strings and the plug-ins' content packs, then onLoad; then a run.</summary>
        public void LoadContent()
        {
            // Skill returns the stored definition, so a flag can be set in the same statement. For
            // example, key "primary" gives the name "AcolytePrimary" and the description token
            // "ACOLYTE_PRIMARY_DESCRIPTION".
            Skill("primary", "ACOLYTE_PRIMARY_NAME", typeof(BladeCombo), 4f, 2, "KEYWORD_AGILE").cancelSprintingOnActivation = false;
            Skill("utility", "ACOLYTE_UTILITY_NAME", typeof(BladeSling), 8f, 1);
            Skill("utilityAlt", "ACOLYTE_UTILITY_ALT_NAME", typeof(ThrowJavelin), 8f, 1);
            SkillDef sacrifice = Skill("special", "ACOLYTE_SPECIAL_NAME", typeof(AimSacrifice), 8f, 1, "KEYWORD_RAPID", "KEYWORD_AGILE");
            // The special's restock is sped up by attack speed buffs and it is cancelled by
            // sprinting. Its cooldown starts only when the skill's state ends.
            sacrifice.attackSpeedBuffsRestockSpeed = sacrifice.canceledFromSprinting = true;
            sacrifice.beginSkillCooldownOnSkillEnd = true;
            // The passives run no real state and never recharge; their definitions carry the name
            // and description tokens.
            Skill("passive", "ACOLYTE_PASSIVE_NAME", typeof(Idle), 0f, 1);
            Skill("passiveAlt", "ACOLYTE_ALTPASSIVE_NAME", typeof(Idle), 0f, 1);
            // The three Harvester skills go into no slot here; SpawnAcolyte hands them to the body
            // swap controller.
            Skill("reaperPrimary", "ACOLYTE_REAPER_PRIMARY_NAME", typeof(EntityStates.LilReaper.SlashStorm), 0f, 1);
            Skill("reaperUtility", "ACOLYTE_REAPER_UTILITY_NAME", typeof(EntityStates.LilReaper.Weapon.SoulStorm), 6f, 1);
            Skill("reaperSpecial", "ACOLYTE_SPECIAL_TRANSFORM_NAME", typeof(Return), 0f, 1);
            // The projectile prefabs are set on the Harvester states and in the projectile catalog
            // before the content packs load below.
            HarvesterProjectiles();
            // From here on, every damage report the server raises is added to hits, to be read
            // back through Hits.
            GlobalEventManager.onServerDamageDealt += Hit;
            // The descriptions are set under the tokens Skill derived, e.g.
            // ACOLYTE_UTILITY_ALT_NAME became ACOLYTE_UTILITY_ALT_DESCRIPTION.
            Language english = Language.currentLanguage;
            english.SetStringByToken("ACOLYTE_PASSIVE_DESCRIPTION", "You cannot heal from items; healing you would get grants attack speed instead. Increases armor by +20.");
            english.SetStringByToken("ACOLYTE_ALTPASSIVE_DESCRIPTION", "Part of the damage you take comes back as recoverable health.");
            english.SetStringByToken("ACOLYTE_UTILITY_DESCRIPTION", "Throw your blade, then dash to where it lands.");
            english.SetStringByToken("ACOLYTE_UTILITY_ALT_DESCRIPTION", "Throw a javelin, then dash to where it lands.");
            english.SetStringByToken("ACOLYTE_SPECIAL_DESCRIPTION", "Deal 400% damage and gain a Conviction.");
            english.SetStringByToken("ACOLYTE_SPECIAL_TRANSFORM_DESCRIPTION", "At 7 Convictions, become the Anima Harvester for a while.");
            // Running these static constructors now makes their item and buff fields initialise
            // before the content packs are loaded.
            foreach (Type content in new[] { typeof(RoR2Content.Items), typeof(RoR2Content.Buffs), typeof(DLC4Content.Items), typeof(DLC4Content.Buffs) })
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(content.TypeHandle);
            ContentManager.LoadContentPacks();
            RoR2Application.onLoad?.Invoke();
            // Opens a server on port 7777 and connects a client from the same process to it. The
            // NetworkServer.Spawn calls in the spawn methods rely on that server.
            NetworkServer.Listen(7777);
            var network = new GameObject("NetworkManager").AddComponent<NetworkManagerSystem>();
            network.OnStartServer();
            network.OnStartClient(ClientScene.ConnectLocalServer());
            run = new GameObject("Run");
            run.AddComponent<Run>();
            // As in the game, the run and its network outlive a stage change.
            UnityEngine.Object.DontDestroyOnLoad(network.gameObject);
            UnityEngine.Object.DontDestroyOnLoad(run);
            user = LocalUserManager.AddUser(new UserProfile());
            Floor();
        }

        /// <summary>The stage's ground, brought again by each new scene.</summary>
        public void Floor()
        {
            // A ground box 400 by 400 metres and 1 metre thick. Its centre sits half a metre down,
            // so its top face lies at y 0.
            var floor = new GameObject("Floor").AddComponent<BoxCollider>();
            floor.size = new Vector3(400f, 1f, 400f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
        }

        /// <summary>The Harvester's projectiles, in the projectile catalog: the slash, a primary skill shot that executes, and the storm's souls; and the Bola.</summary>
        void HarvesterProjectiles()
        {
            // The slash's damage carries PrimarySkillShotExecute with the primary source, which
            // Hit reports as "execute". Both soul storm projectiles use Generic with the utility
            // source.
            EntityStates.LilReaper.SlashStorm.projectilePrefab = Projectile("SlashStormProjectile", DamageTypeExtended.PrimarySkillShotExecute, DamageSource.Primary);
            EntityStates.LilReaper.Weapon.SoulStorm.projectilePrefab = Projectile("SoulStormProjectile", DamageTypeExtended.Generic, DamageSource.Utility);
            EntityStates.LilReaper.Weapon.ReactivateSoulStorm.projectilePrefab = Projectile("ReactivateSoulStormProjectile", DamageTypeExtended.Generic, DamageSource.Utility);
            // All four prefabs are registered in one call. The Bola is reachable only through the
            // catalog, since no state field holds it.
            ProjectileCatalog.SetProjectilePrefabs(new[] { EntityStates.LilReaper.SlashStorm.projectilePrefab,
                EntityStates.LilReaper.Weapon.SoulStorm.projectilePrefab, EntityStates.LilReaper.Weapon.ReactivateSoulStorm.projectilePrefab, Bola() });
        }

        /// <summary>
        /// The Bola projectile with the soul it extracts (a body prefab of the bundle, owned by
        /// whoever extracted it) and its capture and pull effects, kept in its serialized private
        /// fields as the prefab keeps them.
        /// </summary>
        GameObject Bola()
        {
            // The soul body from the bundle gets the components of a player-team body plus
            // ownership, soul control and stat inheritance. Describe later reads its origin body,
            // its owner and its inherited stat types.
            GameObject soul = model.LoadAsset<GameObject>("BolaSoulBody");
            soul.AddComponent<NetworkIdentity>();
            soul.AddComponent<CharacterBody>();
            soul.AddComponent<HealthComponent>();
            soul.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            soul.AddComponent<GenericOwnership>();
            soul.AddComponent<ExtractedSoulController>();
            soul.AddComponent<CharacterBodyInheritStats>();
            GameObject go = new GameObject("BolaProjectile");
            // Kept inactive and across scenes so it stays a template and is never a live
            // projectile itself.
            go.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<ProjectileController>();
            BolaProjectileController bola = go.AddComponent<BolaProjectileController>();
            bola.soulPrefab = soul;
            // Both effect fields are private instance fields, so they are set by name through
            // reflection. A name with no such field makes GetField return null and SetValue throw.
            foreach (var (field, asset) in new[] { ("impactEffect", "BolaImpactEffect"), ("pullEffect", "BolaPullEffect") })
            {
                GameObject effect = model.LoadAsset<GameObject>(asset);
                // Each effect asset gets the EffectComponent that effect prefabs carry.
                effect.AddComponent<EffectComponent>();
                typeof(BolaProjectileController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bola, effect);
            }
            return go;
        }

        /// <summary>
        /// An inactive projectile template kept across scenes. It has a controller, damage typed as
        /// Generic combined with the given extended type and source, a forward speed of 80, and a
        /// single-target impact.
        /// </summary>
        static GameObject Projectile(string name, DamageTypeExtended extended, DamageSource source)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<ProjectileController>();
            go.AddComponent<ProjectileDamage>().damageType = new DamageTypeCombo(DamageType.Generic, extended, source);
            go.AddComponent<ProjectileSimple>().desiredForwardSpeed = 80f;
            go.AddComponent<ProjectileSingleTargetImpact>();
            return go;
        }

        /// <summary>Hits since the last print: the victim, the hit's damage (before crit and armour), its skill slot and flags, and the colour its damage numbers are drawn in when not white.</summary>
        readonly List<string> hits = new List<string>();

        /// <summary>
        /// Builds one line per hit. For example, a crit from the Primary source hitting
        /// "GolemBody(Clone)" for 12.5 gives "Golem 12.5 Primary crit", and a victim with no body
        /// gives "?". "killed" is added when the victim is no longer alive, and a colour only when
        /// the damage colour isn't white.
        /// </summary>
        void Hit(DamageReport report)
        {
            DamageTypeCombo type = report.damageInfo.damageType;
            hits.Add((report.victimBody ? report.victimBody.name.Replace("(Clone)", "").Replace("Body", "") : "?") + " "
                + report.damageInfo.damage.ToString("0.##") + (type.damageSource != DamageSource.NoneSpecified ? " " + type.damageSource : "")
                + ((type.damageTypeExtended & DamageTypeExtended.PrimarySkillShotExecute) != 0 ? " execute" : "")
                + (report.damageInfo.crit ? " crit" : "") + (report.victim && !report.victim.alive ? " killed" : "")
                + (DamageColor.FindColor(report.damageInfo.damageColorIndex) is Color c && c != Color.white ? " colour " + c : ""));
        }

        /// <summary>
        /// Returns the hits recorded since the previous call and clears them, so each call reports
        /// only new hits; with none it returns an empty string.
        /// </summary>
        public string Hits()
        {
            string text = string.Join(", ", hits);
            hits.Clear();
            return text;
        }

        /// <summary>
        /// Builds a definition named from the key, e.g. "utilityAlt" gives "AcolyteUtilityAlt", and
        /// stores it under that key, replacing any earlier one. An empty key throws at key[0].
        /// </summary>
        SkillDef Skill(string key, string token, Type state, float recharge, int stock, params string[] keywords)
        {
            SkillDef def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = "Acolyte" + char.ToUpper(key[0]) + key.Substring(1);
            def.skillNameToken = token;
            def.skillDescriptionToken = token.Replace("_NAME", "_DESCRIPTION");
            def.activationState = new SerializableEntityStateType(state);
            def.baseRechargeInterval = recharge;
            def.baseMaxStock = stock;
            def.keywordTokens = keywords;
            return skills[key] = def;
        }

        /// <summary>A player's Acolyte: the local player's, or (local false) another player's in a two-player run.</summary>
        public Body SpawnAcolyte(Vector3 at, bool local = true)
        {
            GameObject master = new GameObject("AcolyteMaster");
            master.AddComponent<Inventory>();
            master.AddComponent<CharacterMaster>();
            // The player controller's network user is added to the same master object, and the
            // next line reads it back from there.
            master.AddComponent<PlayerCharacterMasterController>().networkUser = master.AddComponent<NetworkUser>();
            // Only a local Acolyte is tied to the local user; another player's gets no local user.
            master.GetComponent<NetworkUser>().localUser = local ? user : null;
            // Built as an inactive, unspawned prefab, so components can be added before anything
            // on it wakes.
            GameObject go = NewBody("AcolyteBody", at, TeamIndex.Player, true);
            CharacterBody body = go.GetComponent<CharacterBody>();
            body.baseNameToken = "ACOLYTE_BODY_NAME";
            body.baseMaxHealth = 110f; body.levelMaxHealth = 33f; body.baseArmor = 20f;
            // Three machines: Body runs the Acolyte's main state, and every skill slot runs on
            // Weapon. Describe finds Backpack by name to read the litany state.
            Machine(go, "Body", typeof(AcolyteCharacterMain));
            EntityStateMachine weapon = Machine(go, "Weapon", typeof(Idle));
            Machine(go, "Backpack", typeof(Idle));
            // Only the primary, utility and special slots are filled. ChooseSkill and Describe
            // handle just these three, and secondary input reaches no slot.
            SkillLocator locator = go.AddComponent<SkillLocator>();
            locator.primary = Slot(go, skills["primary"], weapon);
            locator.utility = Slot(go, skills["utility"], weapon);
            locator.special = Slot(go, skills["special"], weapon);
            // The model is built before ModelLocator and the body swap controller, which both take
            // it.
            GameObject mdl = Model(go);
            go.AddComponent<ModelLocator>().modelTransform = mdl.transform;
            AcolyteBodySwapController swap = go.AddComponent<AcolyteBodySwapController>();
            swap.acolyteModel = mdl;
            swap.reaperPrimarySkill = skills["reaperPrimary"];
            swap.reaperUtilitySkill = skills["reaperUtility"];
            swap.reaperSpecialSkill = skills["reaperSpecial"];
            go.AddComponent<AcolyteFormController>();
            // As the game does: the body is a copy of the prefab, "AcolyteBody(Clone)", given its master.
            GameObject prefab = go;
            // The copy is made while the prefab is still inactive, then the prefab is destroyed.
            // The body reference has to be fetched again from the copy, because the old one
            // belonged to the destroyed prefab.
            go = UnityEngine.Object.Instantiate(prefab);
            UnityEngine.Object.DestroyImmediate(prefab);
            body = go.GetComponent<CharacterBody>();
            // The copy starts out inactive like its prefab, so it is activated before it gets its
            // master and is spawned.
            go.SetActive(true);
            body.masterObject = master;
            NetworkServer.Spawn(go);
            // Only the local body is cached, so PushInput never drives another player's Acolyte.
            if (local) user.cachedBody = body;
            return new Body { body = body, master = master };
        }

        /// <summary>
        /// Spawns at once, then links the master. A health of zero or less falls back to 480. With
        /// no level growth and no regeneration, its health changes only through damage.
        /// </summary>
        public Body SpawnEnemy(string name, Vector3 at, float health, HashSet<string> flags)
        {
            GameObject master = new GameObject(name + "Master");
            master.AddComponent<Inventory>();
            master.AddComponent<CharacterMaster>();
            GameObject go = NewBody(name + "Body", at, TeamIndex.Monster);
            CharacterBody body = go.GetComponent<CharacterBody>();
            body.masterObject = master;
            body.baseMaxHealth = health > 0f ? health : 480f; body.levelMaxHealth = 0f; body.baseRegen = 0f;
            // Recognised flags are "boss", "champion" and "flying"; any other text in the set is
            // ignored.
            body.isBoss = flags.Contains("boss"); body.isChampion = flags.Contains("champion");
            if (flags.Contains("flying")) { body.characterMotor.isFlying = true; body.characterMotor.useGravity = false; }
            // Only a Body machine and no skill locator, so Describe lists no skill slots for an
            // enemy.
            Machine(go, "Body", typeof(GenericCharacterMain));
            return new Body { body = body, master = master };
        }

        /// <summary>A body object; a prefab stays inactive and unspawned until it is instantiated.</summary>
        GameObject NewBody(string name, Vector3 at, TeamIndex team, bool prefab = false)
        {
            GameObject go = new GameObject(name);
            if (prefab) go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<CharacterBody>();
            go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>().teamIndex = team;
            go.AddComponent<InputBankTest>();
            go.AddComponent<CharacterMotor>();
            // The body's collision capsule, on the layer bodies collide on; its motor collides
            // with everything but hurt boxes.
            go.layer = BodyLayer;
            // The capsule is centred 1 metre up, so a body placed at y 0 stands on the floor's top
            // face.
            go.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
            // ~(1 << 13) sets every layer bit except 13, so the motor collides with everything but
            // the hurt box layer.
            go.AddComponent<KinematicCharacterMotor>().CollidableLayers = ~(1 << EntityPreciseLayer);
            go.AddComponent<CharacterDirection>();
            HurtBoxGroup group = go.AddComponent<HurtBoxGroup>();
            // A single hurt box, 1 metre up on the hurt box layer, serves as both the main hurt
            // box and the group's only entry.
            GameObject hurt = new GameObject("HurtBox");
            hurt.layer = EntityPreciseLayer;
            hurt.transform.SetParent(go.transform, false);
            hurt.transform.localPosition = new Vector3(0f, 1f, 0f);
            hurt.AddComponent<CapsuleCollider>();
            group.mainHurtBox = hurt.AddComponent<HurtBox>();
            group.hurtBoxes = new[] { group.mainHurtBox };
            // Prefabs stay unspawned; SpawnAcolyte spawns the copy it makes instead.
            if (!prefab) NetworkServer.Spawn(go);
            return go;
        }

        /// <summary>
        /// The initial and main states are the same type, so the machine starts in that state and
        /// falls back to it.
        /// </summary>
        static EntityStateMachine Machine(GameObject go, string name, Type main)
        {
            EntityStateMachine machine = go.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = machine.mainStateType = new SerializableEntityStateType(main);
            return machine;
        }

        static GenericSkill Slot(GameObject go, SkillDef def, EntityStateMachine machine)
        {
            GenericSkill slot = go.AddComponent<GenericSkill>();
            slot.baseSkill = def;
            slot.stateMachine = machine;
            return slot;
        }

        /// <summary>The Acolyte's model: Animator, the audited rig and the hand and weapon renderers.</summary>
        GameObject Model(GameObject body)
        {
            // Builds ModelBase/mdlAcolyte/Armature/ROOT/base/chest/head. The model transform is
            // mdlAcolyte, so Give can find the head by the relative path
            // Armature/ROOT/base/chest/head.
            GameObject baseObject = Child(body.transform, "ModelBase").gameObject;
            Transform mdl = Child(baseObject.transform, "mdlAcolyte");
            Transform chest = Child(Child(Child(Child(mdl, "Armature"), "ROOT"), "base"), "chest");
            // The head bone is made only so item displays have a parent; it moves nothing.
            Child(chest, "head");
            Transform wrist = Child(Child(chest, "arm_av_R_upper_jnt"), "arm_av_R_wrist_jnt");
            Transform middle = Child(wrist, "finger_middle_av_R_00_jnt");
            // The order of these bones is the order the arm mesh's bone indices refer to: wrist,
            // middle 00, middle 02, pointer 02, ring 02. Entries 2 to 4 are placed below by index.
            Transform[] handBones = { wrist, middle, Child(middle, "finger_middle_av_R_02_jnt"),
                Child(wrist, "finger_pointer_av_R_02_jnt"), Child(wrist, "finger_ring_av_R_02_jnt") };
            // Where her bones sit: the bind pose her arm's mesh is skinned in.
            chest.parent.localPosition = new Vector3(0f, 1f, 0f);
            // Positions are relative to each parent. The chest sits 0.45 above "base", which is 1
            // metre up, so the chest ends up 1.45 metres above the model.
            chest.localPosition = new Vector3(0f, 0.45f, 0f);
            wrist.parent.localPosition = new Vector3(0.22f, 0.05f, 0f);
            wrist.localPosition = new Vector3(0.05f, -0.5f, 0.1f);
            middle.localPosition = new Vector3(0f, -0.08f, 0.04f);
            handBones[2].localPosition = new Vector3(0f, -0.07f, 0.03f);
            handBones[3].localPosition = new Vector3(0.035f, -0.14f, 0.06f);
            handBones[4].localPosition = new Vector3(-0.035f, -0.14f, 0.06f);
            SkinnedMeshRenderer hand = Child(mdl, "right_arm").gameObject.AddComponent<SkinnedMeshRenderer>();
            hand.sharedMesh = model.LoadAsset<Mesh>("AcolyteRightArm");
            hand.bones = handBones;
            hand.sharedMaterials = GameEffects.ArmMaterials;
            // The weapon and body renderers get meshes only, with no bones or materials.
            Child(mdl, "Acolyte_Weapon_geo").gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = model.LoadAsset<Mesh>("AcolyteWeapon");
            Child(mdl, "AcolyteMesh").gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = model.LoadAsset<Mesh>("AcolyteBodyMesh");
            Child(Child(baseObject.transform, "UnitedChildren"), "UnionHead");
            // Her named children: the base her dash effects follow and the muzzle of her swings.
            mdl.gameObject.AddComponent<ChildLocator>().transformPairs = new[] {
                new ChildLocator.NameTransformPair { name = "Base", transform = chest.parent },
                new ChildLocator.NameTransformPair { name = GameEffects.Muzzle, transform = chest } };
            // The Animator sits on mdlAcolyte, and DescribeModel compares other animators against
            // its controller.
            Animator animator = mdl.gameObject.AddComponent<Animator>();
            animator.avatar = model.LoadAsset<Avatar>("AcolyteAvatar");
            animator.runtimeAnimatorController = model.LoadAsset<RuntimeAnimatorController>("animAcolyte");
            // Her melee hit boxes (metres, beside the rig): the Quickstrikes' blade ahead of her,
            // the Blade Sling catch around her.
            HitBoxes(mdl, "Blade", new Vector3(0f, 1f, 1f), new Vector3(2.5f, 2.5f, 2.5f));
            HitBoxes(mdl, "BladeCatch", new Vector3(0f, 1f, 0.5f), new Vector3(2.5f, 2.5f, 2.5f));
            return mdl.gameObject;
        }

        /// <summary>
        /// The box becomes a sibling of the model under ModelBase, named e.g. "BladeHitbox", while
        /// its group sits on the model. Each call adds one more HitBoxGroup holding that single
        /// box.
        /// </summary>
        static void HitBoxes(Transform mdl, string group, Vector3 centre, Vector3 size)
        {
            Transform box = Child(mdl.parent, group + "Hitbox");
            box.localPosition = centre;
            box.localScale = size;
            HitBoxGroup hitBoxGroup = mdl.gameObject.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = group;
            hitBoxGroup.hitBoxes = new[] { box.gameObject.AddComponent<HitBox>() };
        }

        /// <summary>
        /// Always makes a new child and never looks for an existing one, so the same name used
        /// twice gives two children.
        /// </summary>
        static Transform Child(Transform parent, string name)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            return child;
        }

        /// <summary>What the player's controller hands the body's input bank each frame.</summary>
        public void PushInput(Vector3 aim, Vector3 move, Func<string, bool> down)
        {
            // Does nothing until a local Acolyte has been spawned, or after its body or input bank
            // is gone.
            CharacterBody body = user?.cachedBody;
            if (!body || !body.inputBank) return;
            InputBankTest bank = body.inputBank;
            bank.aimDirection = aim;
            bank.moveVector = move;
            bank.skill1.PushState(down("primary"));
            // Secondary is pushed too, although the Acolyte has no secondary slot to act on it.
            bank.skill2.PushState(down("secondary"));
            bank.skill3.PushState(down("utility"));
            bank.skill4.PushState(down("special"));
            bank.jump.PushState(down("jump"));
            bank.sprint.PushState(down("sprint"));
            // The one sprint key drives both the sprint button and the raw sprint input.
            bank.rawSprintInput.PushState(down("sprint"));
        }

        public void Give(Body target, string item, int count)
        {
            // Searches every loaded ItemDef by name and throws when none matches or the body has
            // no inventory.
            ItemDef def = Resources.FindObjectsOfTypeAll<ItemDef>().FirstOrDefault(i => i.name == item)
                ?? throw new InvalidOperationException("no item " + item);
            (target.body.inventory ?? throw new InvalidOperationException("no inventory")).GiveItem(def, count);
            // Her model shows the item as its item display rules say: on her head.
            Transform head = target.body.modelLocator ? target.body.modelLocator.modelTransform.Find("Armature/ROOT/base/chest/head") : null;
            // Skips bodies without a model or head. An item already displayed isn't added again,
            // so giving it twice leaves one display.
            if (!head || head.Find("Display" + item)) return;
            GameObject display = new GameObject("Display" + item);
            display.transform.SetParent(head, false);
            // The ItemDisplay marks the object so DescribeModel can leave its renderer out of the
            // native count.
            display.AddComponent<ItemDisplay>();
            display.AddComponent<MeshRenderer>();
        }

        /// <summary>Her model: native renderers shown, live copies of it, and where her item displays sit on their bones.</summary>
        public string DescribeModel(Body target)
        {
            Transform model = target.body.modelLocator.modelTransform;
            RuntimeAnimatorController controller = model.GetComponent<Animator>().runtimeAnimatorController;
            // Renderers of the model itself, inactive ones included, leaving out anything under an
            // item display.
            var renderers = model.GetComponentsInChildren<Renderer>(true).Where(r => !r.GetComponentInParent<ItemDisplay>()).ToList();
            // Counts other active animators that share the model's controller and don't belong to
            // a character body.
            int copies = Resources.FindObjectsOfTypeAll<Animator>().Count(a => a && a.transform != model && !a.GetComponentInParent<CharacterBody>() && a.gameObject.activeInHierarchy && a.runtimeAnimatorController == controller);
            var displays = model.GetComponentsInChildren<ItemDisplay>(true).Select(d => d.name + " on " + d.transform.parent.name + " offset " + Program.Fmt(d.transform.localPosition));
            return "model: native renderers shown " + renderers.Count(r => r.enabled) + "/" + renderers.Count + " copies " + copies
                + " item displays [" + string.Join(", ", displays) + "]";
        }

        public void Buff(Body target, string buff, float seconds)
        {
            BuffDef def = Resources.FindObjectsOfTypeAll<BuffDef>().FirstOrDefault(b => b.name == buff)
                ?? throw new InvalidOperationException("no buff " + buff);
            // A positive duration adds a timed stack; zero or less adds a stack with no timer.
            if (seconds > 0f) target.body.AddTimedBuff(def, seconds); else target.body.AddBuff(def);
        }

        /// <summary>The world hits the body; returns whether the hit was rejected.</summary>
        public bool Damage(Body target, float amount)
        {
            // The hit has no attacker and a proc coefficient of 1. The rejected flag is read after
            // TakeDamage, so a hit the health component rejected returns true.
            var info = new DamageInfo { damage = amount, position = target.body.corePosition, procCoefficient = 1f };
            target.body.healthComponent.TakeDamage(info);
            return info.rejected;
        }

        /// <summary>The player's loadout choice for a skill slot (a key of the content's skills, e.g. utilityAlt).</summary>
        public void ChooseSkill(Body target, string slot, string skill)
        {
            SkillLocator locator = target.body.skillLocator;
            // Only primary, utility and special are accepted; any other slot gives null and
            // throws, as an unknown skill key does.
            GenericSkill genericSkill = slot == "primary" ? locator.primary : slot == "utility" ? locator.utility : slot == "special" ? locator.special : null;
            if (!genericSkill || !skills.TryGetValue(skill, out SkillDef def)) throw new InvalidOperationException("no skill " + slot + " " + skill);
            // Setting both the base skill and the assigned one makes the slot report the new
            // definition as its default as well as its current skill.
            genericSkill.baseSkill = def;
            genericSkill.AssignSkill(def);
        }

        /// <summary>Convictions gained as a claw or Sacrifice hit gives them; at 7 the game invokes the Litany.</summary>
        public void Souls(Body target, int count)
        {
            (target.body.GetComponent<AcolyteFormController>() ?? throw new InvalidOperationException("no form controller")).AddSouls(count);
        }

        /// <summary>A box of ground centred at the point, as the floor is.</summary>
        public void Terrain(Vector3 at, Vector3 size)
        {
            // Centred at the point, as the floor is. For example, at (0, 1, 0) with size (4, 2,
            // 4), it spans y 0 to 2.
            BoxCollider box = new GameObject("Terrain").AddComponent<BoxCollider>();
            box.size = size;
            box.transform.position = at;
        }

        public void EchoForm(Body target, bool on)
        {
            (target.body.GetComponent<AcolyteFormController>() ?? throw new InvalidOperationException("no form controller")).isEchoForm = on;
        }

        /// <summary>The catalogue indices of a plug-in's entity states and of every buff (-1: not catalogued).</summary>
        public string Catalog(Assembly plugin)
        {
            // Concrete EntityState types of the plug-in, sorted by name, each with its catalogue
            // index as an int.
            var states = plugin.GetTypes().Where(t => typeof(EntityState).IsAssignableFrom(t) && !t.IsAbstract).OrderBy(t => t.Name)
                .Select(t => t.Name + "=" + (int)EntityStateCatalog.GetStateIndex(t));
            var buffs = Resources.FindObjectsOfTypeAll<BuffDef>().Select(d => d.name + "=" + (int)d.buffIndex);
            return "states [" + string.Join(", ", states) + "] buffs [" + string.Join(", ", buffs) + "]";
        }

        public string Localized(string token) => Language.currentLanguage.GetLocalizedStringByToken(token);

        /// <summary>A skill definition of the game's content (primary, utility, utilityAlt, special, passive, passiveAlt) as it is now.</summary>
        public string DescribeSkill(string key)
        {
            // Reads the definition as it is now, so flags changed after LoadContent show here;
            // null keywords print as an empty list.
            if (!skills.TryGetValue(key, out SkillDef d)) throw new InvalidOperationException("no skill " + key);
            return "skill " + key + " " + d.skillName + ": cooldown " + d.baseRechargeInterval.ToString("0.##") + " max stock " + d.baseMaxStock
                + " cancel sprinting " + d.cancelSprintingOnActivation + " canceled from sprinting " + d.canceledFromSprinting
                + " attack speed restock " + d.attackSpeedBuffsRestockSpeed + " keywords [" + string.Join(", ", d.keywordTokens ?? new string[0]) + "]";
        }

        /// <summary>Live objects whose name contains the text, with the inactive ones and their parents marked.</summary>
        public static string Objects(string text) => string.Join(", ", Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g && g.name.Contains(text))
            .Select(g => g.name + (g.activeInHierarchy ? "" : " (inactive" + (g.transform.parent ? " under " + g.transform.parent.name : "") + ")")));

        /// <summary>What appeared and went on screen since the last print, in order.</summary>
        public string Effects()
        {
            // Returns the render records since the previous call and clears them, as Hits does.
            string text = string.Join(", ", RenderRecord.lines);
            RenderRecord.lines.Clear();
            return text;
        }

        public string Describe(string name, Body target)
        {
            CharacterBody b = target.body;
            // A destroyed body reads as "gone".
            if (!b) return name + ": gone";
            HealthComponent h = b.healthComponent;
            var s = new StringBuilder(name + ": health " + h.health.ToString("0.##") + "/" + h.fullHealth.ToString("0.##")
                + " recoverable " + h.regainableHealth.ToString("0.##") + " armor " + b.armor.ToString("0.##")
                + " move " + b.moveSpeed.ToString("0.##") + " attack speed " + b.attackSpeed.ToString("0.##")
                + " at " + Program.Fmt(b.transform.position));
            // The timed buff list is a private field, read by reflection so each buff's timed
            // stacks can be shown.
            var timed = (List<CharacterBody.TimedBuff>)typeof(CharacterBody).GetField("timedBuffs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);
            // Lists each buff the body has. For example, two timed stacks with 3 and 1.5 seconds
            // left read "x2 (2 timed, longest 3 s)" after the buff's name.
            var buffs = Resources.FindObjectsOfTypeAll<BuffDef>().Where(d => b.GetBuffCount(d) > 0).Select(d => d.name + "x" + b.GetBuffCount(d)
                + (timed.Any(t => t.buffIndex == d.buffIndex) ? " (" + timed.Count(t => t.buffIndex == d.buffIndex) + " timed, longest "
                    + timed.Where(t => t.buffIndex == d.buffIndex).Max(t => t.timer).ToString("0.##") + " s)" : ""));
            s.Append(" buffs [" + string.Join(", ", buffs) + "]");
            if (b.skillLocator)
                foreach (var slot in new[] { ("primary", b.skillLocator.primary), ("utility", b.skillLocator.utility), ("special", b.skillLocator.special) })
                    if (slot.Item2) s.Append(" " + slot.Item1 + " " + slot.Item2.stock + "/" + slot.Item2.maxStock
                        + " cd " + slot.Item2.GetFinalRechargeInterval().ToString("0.##"));
            AcolyteFormController form = b.GetComponent<AcolyteFormController>();
            if (form) s.Append(" souls " + form.souls + (form.isEchoForm ? " echo form" : ""));
            // The extracted souls are a private list of the form controller. Destroyed entries are
            // dropped, and a body without a form controller gets an empty list.
            var extracted = form ? ((List<ExtractedSoulController>)typeof(AcolyteFormController).GetField("extractedSouls", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(form)).Where(x => x).ToList() : new List<ExtractedSoulController>();
            if (extracted.Count > 0) s.Append(" extracted souls [" + string.Join(", ", extracted.Select(x => (x.originBody ? x.originBody.name.Replace("Body", "") : "?")
                + (x.genericOwnership.ownerObject == b.gameObject ? " owned" : "") + " inheriting " + (int)x.GetComponent<CharacterBodyInheritStats>().NetworkinheritStatTypes)) + "]");
            AcolyteBodySwapController harvester = b.GetComponent<AcolyteBodySwapController>();
            // In Harvester form, and when the Backpack machine is in the litany state, the private
            // remaining time of that state is read by reflection.
            if (harvester && harvester.isReaperForm) s.Append(" Harvester form" + (EntityStateMachine.FindByCustomName(b.gameObject, "Backpack")?.state
                is EntityStates.Acolyte.Backpack.ReaperActivate litany ? ", litany left " + ((float)typeof(EntityStates.Acolyte.Backpack.BaseBackpackState)
                .GetField("remaining", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(litany)).ToString("0.##") + " s" : ""));
            foreach (EntityStateMachine m in b.GetComponents<EntityStateMachine>())
                s.Append(" " + m.customName + "=" + (m.state != null ? m.state.GetType().Name : "none"));
            foreach (Light light in b.GetComponentsInChildren<Light>())
                s.Append(" light " + light.color + " range " + light.range.ToString("0.##") + " intensity " + light.intensity.ToString("0.##"));
            return s.ToString();
        }

        public void EndRun()
        {
            // Destroys the run object if it still exists; the network manager object stays.
            if (run) UnityEngine.Object.Destroy(run);
        }
    }
}
