// The game's part of the start, played in the stand-in (stubs/): its content, a run with one local
// player, and the bodies a scenario spawns, built as the game's prefabs would be.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EntityStates;
using EntityStates.Acolyte;
using EntityStates.Acolyte.Weapon;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Networking;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace Example
{
    public sealed class Game
    {
        public sealed class Body
        {
            public CharacterBody body;
            public GameObject master;
        }

        const int EntityPreciseLayer = 13;
        readonly AssetBundle model;
        readonly Dictionary<string, SkillDef> skills = new Dictionary<string, SkillDef>();
        LocalUser user;
        GameObject run;

        public Game(string folder)
        {
            model = AssetBundle.LoadFromFile(Path.Combine(folder, "acolyte-model"));
            if (!model) throw new InvalidOperationException("game model bundle missing in " + folder);
        }

        /// <summary>The game's content: skills, strings and the plug-ins' content packs, then onLoad; then a run.</summary>
        public void LoadContent()
        {
            Skill("primary", "ACOLYTE_PRIMARY_NAME", typeof(BladeCombo), 4f, 2, "KEYWORD_AGILE");
            Skill("utility", "ACOLYTE_UTILITY_NAME", typeof(BladeSling), 8f, 1);
            Skill("utilityAlt", "ACOLYTE_UTILITY_ALT_NAME", typeof(ThrowJavelin), 8f, 1);
            Skill("special", "ACOLYTE_SPECIAL_NAME", typeof(AimSacrifice), 8f, 1, "KEYWORD_RAPID", "KEYWORD_AGILE").attackSpeedBuffsRestockSpeed = true;
            Skill("passive", "ACOLYTE_PASSIVE_NAME", typeof(Idle), 0f, 1);
            Skill("passiveAlt", "ACOLYTE_ALTPASSIVE_NAME", typeof(Idle), 0f, 1);
            Language english = Language.currentLanguage;
            english.SetStringByToken("ACOLYTE_PASSIVE_DESCRIPTION", "Healing grants attack speed. Increases armor by +20.");
            english.SetStringByToken("ACOLYTE_SPECIAL_DESCRIPTION", "Deal 400% damage and gain a Conviction.");
            ContentManager.LoadContentPacks();
            RoR2Application.onLoad?.Invoke();
            NetworkServer.Listen(7777);
            var network = new GameObject("NetworkManager").AddComponent<NetworkManagerSystem>();
            network.OnStartServer();
            network.OnStartClient(ClientScene.ConnectLocalServer());
            run = new GameObject("Run");
            run.AddComponent<Run>();
            user = LocalUserManager.AddUser(new UserProfile());
            var floor = new GameObject("Floor").AddComponent<BoxCollider>();
            floor.size = new Vector3(400f, 1f, 400f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
        }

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

        public Body SpawnAcolyte(Vector3 at)
        {
            GameObject master = new GameObject("AcolyteMaster");
            master.AddComponent<Inventory>();
            master.AddComponent<CharacterMaster>();
            master.AddComponent<PlayerCharacterMasterController>().networkUser = master.AddComponent<NetworkUser>();
            master.GetComponent<NetworkUser>().localUser = user;
            GameObject go = NewBody("AcolyteBody", at, TeamIndex.Player);
            CharacterBody body = go.GetComponent<CharacterBody>();
            body.baseNameToken = "ACOLYTE_BODY_NAME";
            body.baseMaxHealth = 110f; body.levelMaxHealth = 33f; body.baseArmor = 20f;
            body.masterObject = master;
            Machine(go, "Body", typeof(AcolyteCharacterMain));
            EntityStateMachine weapon = Machine(go, "Weapon", typeof(Idle));
            Machine(go, "Backpack", typeof(Idle));
            SkillLocator locator = go.AddComponent<SkillLocator>();
            locator.primary = Slot(go, skills["primary"], weapon);
            locator.utility = Slot(go, skills["utility"], weapon);
            locator.special = Slot(go, skills["special"], weapon);
            GameObject mdl = Model(go);
            go.AddComponent<ModelLocator>().modelTransform = mdl.transform;
            go.AddComponent<AcolyteBodySwapController>().acolyteModel = mdl;
            go.AddComponent<AcolyteFormController>();
            user.cachedBody = body;
            return new Body { body = body, master = master };
        }

        public Body SpawnEnemy(string name, Vector3 at, float health, HashSet<string> flags)
        {
            GameObject go = NewBody(name + "Body", at, TeamIndex.Monster);
            CharacterBody body = go.GetComponent<CharacterBody>();
            body.baseMaxHealth = health > 0f ? health : 480f; body.levelMaxHealth = 0f;
            body.isBoss = flags.Contains("boss"); body.isChampion = flags.Contains("champion");
            if (flags.Contains("flying")) { body.characterMotor.isFlying = true; body.characterMotor.useGravity = false; }
            Machine(go, "Body", typeof(GenericCharacterMain));
            return new Body { body = body };
        }

        GameObject NewBody(string name, Vector3 at, TeamIndex team)
        {
            GameObject go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<CharacterBody>();
            go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>().teamIndex = team;
            go.AddComponent<InputBankTest>();
            go.AddComponent<CharacterMotor>();
            go.AddComponent<CharacterDirection>();
            HurtBoxGroup group = go.AddComponent<HurtBoxGroup>();
            GameObject hurt = new GameObject("HurtBox");
            hurt.layer = EntityPreciseLayer;
            hurt.transform.SetParent(go.transform, false);
            hurt.transform.localPosition = new Vector3(0f, 1f, 0f);
            hurt.AddComponent<CapsuleCollider>();
            group.mainHurtBox = hurt.AddComponent<HurtBox>();
            group.hurtBoxes = new[] { group.mainHurtBox };
            NetworkServer.Spawn(go);
            return go;
        }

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
            GameObject baseObject = Child(body.transform, "ModelBase").gameObject;
            Transform mdl = Child(baseObject.transform, "mdlAcolyte");
            Transform chest = Child(Child(Child(Child(mdl, "Armature"), "ROOT"), "base"), "chest");
            Child(chest, "head");
            Transform wrist = Child(Child(chest, "arm_av_R_upper_jnt"), "arm_av_R_wrist_jnt");
            Transform middle = Child(wrist, "finger_middle_av_R_00_jnt");
            Transform[] handBones = { wrist, middle, Child(middle, "finger_middle_av_R_02_jnt"),
                Child(wrist, "finger_pointer_av_R_02_jnt"), Child(wrist, "finger_ring_av_R_02_jnt") };
            SkinnedMeshRenderer hand = Child(mdl, "right_arm").gameObject.AddComponent<SkinnedMeshRenderer>();
            hand.sharedMesh = model.LoadAsset<Mesh>("AcolyteRightArm");
            hand.bones = handBones;
            Child(mdl, "Acolyte_Weapon_geo").gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = model.LoadAsset<Mesh>("AcolyteWeapon");
            Child(mdl, "AcolyteMesh").gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = model.LoadAsset<Mesh>("AcolyteBodyMesh");
            Child(Child(baseObject.transform, "UnitedChildren"), "UnionHead");
            Animator animator = mdl.gameObject.AddComponent<Animator>();
            animator.avatar = model.LoadAsset<Avatar>("AcolyteAvatar");
            animator.runtimeAnimatorController = model.LoadAsset<RuntimeAnimatorController>("animAcolyte");
            return mdl.gameObject;
        }

        static Transform Child(Transform parent, string name)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            return child;
        }

        /// <summary>What the player's controller hands the body's input bank each frame.</summary>
        public void PushInput(Vector3 aim, Vector3 move, Func<string, bool> down)
        {
            CharacterBody body = user?.cachedBody;
            if (!body || !body.inputBank) return;
            InputBankTest bank = body.inputBank;
            bank.aimDirection = aim;
            bank.moveVector = move;
            bank.skill1.PushState(down("primary"));
            bank.skill2.PushState(down("secondary"));
            bank.skill3.PushState(down("utility"));
            bank.skill4.PushState(down("special"));
            bank.jump.PushState(down("jump"));
            bank.sprint.PushState(down("sprint"));
        }

        public void Give(Body target, string item, int count)
        {
            ItemDef def = Resources.FindObjectsOfTypeAll<ItemDef>().FirstOrDefault(i => i.name == item)
                ?? throw new InvalidOperationException("no item " + item);
            (target.body.inventory ?? throw new InvalidOperationException("no inventory")).GiveItem(def, count);
        }

        public void Buff(Body target, string buff, float seconds)
        {
            BuffDef def = Resources.FindObjectsOfTypeAll<BuffDef>().FirstOrDefault(b => b.name == buff)
                ?? throw new InvalidOperationException("no buff " + buff);
            if (seconds > 0f) target.body.AddTimedBuff(def, seconds); else target.body.AddBuff(def);
        }

        public void Damage(Body target, float amount)
        {
            target.body.healthComponent.TakeDamage(new DamageInfo { damage = amount, position = target.body.corePosition, procCoefficient = 1f });
        }

        public string Localized(string token) => Language.currentLanguage.GetLocalizedStringByToken(token);

        public string Effects() => string.Join(", ", Resources.FindObjectsOfTypeAll<EffectComponent>().Where(e => e).Select(e => e.gameObject.name));

        public string Describe(string name, Body target)
        {
            CharacterBody b = target.body;
            if (!b) return name + ": gone";
            HealthComponent h = b.healthComponent;
            var s = new StringBuilder(name + ": health " + h.health.ToString("0.##") + "/" + h.fullHealth.ToString("0.##")
                + " recoverable " + h.regainableHealth.ToString("0.##") + " armor " + b.armor.ToString("0.##")
                + " move " + b.moveSpeed.ToString("0.##") + " attack speed " + b.attackSpeed.ToString("0.##")
                + " at " + Program.Fmt(b.transform.position));
            var buffs = Resources.FindObjectsOfTypeAll<BuffDef>().Where(d => b.GetBuffCount(d) > 0).Select(d => d.name + "x" + b.GetBuffCount(d));
            s.Append(" buffs [" + string.Join(", ", buffs) + "]");
            if (b.skillLocator)
                foreach (var slot in new[] { ("primary", b.skillLocator.primary), ("utility", b.skillLocator.utility), ("special", b.skillLocator.special) })
                    if (slot.Item2) s.Append(" " + slot.Item1 + " " + slot.Item2.stock + "/" + slot.Item2.maxStock
                        + " cd " + slot.Item2.GetFinalRechargeInterval().ToString("0.##"));
            foreach (EntityStateMachine m in b.GetComponents<EntityStateMachine>())
                s.Append(" " + m.customName + "=" + (m.state != null ? m.state.GetType().Name : "none"));
            return s.ToString();
        }

        public void EndRun()
        {
            if (run) UnityEngine.Object.Destroy(run);
        }
    }
}
