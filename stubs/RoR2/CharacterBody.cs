// Stand-in for the game's RoR2.CharacterBody (the game is not available here).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>
    /// A character in the world: its stats, computed from base and per-level values, items and
    /// buffs; its buffs with counts and timers; and links to its other components.
    /// </summary>
    public class CharacterBody : NetworkBehaviour
    {
        /// <summary>
        /// Only None is defined here, while the game's BodyFlags has many flags such as Mechanical
        /// and ImmuneToExecutes, so code testing any other flag always sees it unset.
        /// </summary>
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0u,
        }

        /// <summary>One timed stack of a buff; the stack is removed when the timer runs out.</summary>
        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
            internal BuffDef buffDef;
        }

        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();

        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList =
            new ReadOnlyCollection<CharacterBody>(instancesList);

        public static event Action<CharacterBody> onBodyStartGlobal;
        public static event Action<CharacterBody> onBodyDestroyGlobal;
        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;

        public string baseNameToken;
        public BodyFlags bodyFlags;
        public HullClassification hullClassification;
        public bool isBoss;
        public bool isChampion;
        public Transform coreTransform;

        public float baseMaxHealth = 100f;
        public float levelMaxHealth = 30f;
        public float baseRegen = 1f;
        public float levelRegen = 0.2f;
        public float baseMoveSpeed = 7f;
        public float levelMoveSpeed;
        public float baseDamage = 12f;
        public float levelDamage = 2.4f;
        public float baseAttackSpeed = 1f;
        public float levelAttackSpeed;
        public float baseCrit = 1f;
        public float levelCrit;
        public float baseArmor;
        public float levelArmor;
        public float sprintingSpeedMultiplier = 1.45f;

        private readonly Dictionary<BuffDef, int> buffCounts = new Dictionary<BuffDef, int>();
        private List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private GameObject masterObjectValue;
        private Inventory subscribedInventory;
        private BodyIndex bodyIndexValue = BodyIndex.None;
        private bool sprinting;
        private bool statsDirty = true;
        private HealthComponent healthComponentValue;
        private SkillLocator skillLocatorValue;
        private TeamComponent teamComponentValue;
        private ModelLocator modelLocatorValue;
        private InputBankTest inputBankValue;
        private CharacterMotor characterMotorValue;
        private CharacterDirection characterDirectionValue;

        /// <summary>
        /// Set directly here and 1 by default. The game's body works its level out from its team's
        /// level when it recalculates stats, so a level set from outside does not hold there.
        /// </summary>
        public float level { get; set; } = 1f;

        public float maxHealth { get; private set; }

        public float regen { get; private set; }

        public float moveSpeed { get; private set; }

        public float damage { get; private set; }

        public float attackSpeed { get; private set; }

        public float crit { get; private set; }

        public float armor { get; private set; }

        public bool isSprinting
        {
            get { return sprinting; }
            set
            {
                if (sprinting == value) return;
                sprinting = value;
                statsDirty = true;
            }
        }

        public HealthComponent healthComponent
        {
            get { return Resolve(ref healthComponentValue); }
        }

        public SkillLocator skillLocator
        {
            get { return Resolve(ref skillLocatorValue); }
        }

        public TeamComponent teamComponent
        {
            get { return Resolve(ref teamComponentValue); }
        }

        public ModelLocator modelLocator
        {
            get { return Resolve(ref modelLocatorValue); }
        }

        public InputBankTest inputBank
        {
            get { return Resolve(ref inputBankValue); }
        }

        public CharacterMotor characterMotor
        {
            get { return Resolve(ref characterMotorValue); }
        }

        public CharacterDirection characterDirection
        {
            get { return Resolve(ref characterDirectionValue); }
        }

        public Inventory inventory { get; private set; }

        /// <summary>The object of the master that controls this body; setting it links the master's inventory.</summary>
        public GameObject masterObject
        {
            get { return masterObjectValue; }
            set
            {
                masterObjectValue = value;
                CharacterMaster owner = value ? value.GetComponent<CharacterMaster>() : null;
                SetInventory(owner ? owner.inventory : GetComponent<Inventory>());
            }
        }

        public CharacterMaster master
        {
            get { return masterObjectValue ? masterObjectValue.GetComponent<CharacterMaster>() : null; }
        }

        public bool isPlayerControlled
        {
            get
            {
                CharacterMaster owner = master;
                return owner && owner.playerCharacterMasterController;
            }
        }

        public bool hasEffectiveAuthority
        {
            get { return Util.HasEffectiveAuthority(gameObject); }
        }

        public BodyIndex bodyIndex
        {
            get
            {
                if (bodyIndexValue == BodyIndex.None) bodyIndexValue = BodyCatalog.FindBodyIndex(gameObject);
                return bodyIndexValue;
            }
            set { bodyIndexValue = value; }
        }

        public Vector3 corePosition
        {
            get { return coreTransform ? coreTransform.position : transform.position; }
        }

        /// <summary>
        /// Always the object's own position here. The game's body lowers it by half its character
        /// motor's capsule height when it has a motor.
        /// </summary>
        public Vector3 footPosition
        {
            get { return transform.position; }
        }

        public string GetDisplayName()
        {
            string token = baseNameToken;
            if (string.IsNullOrEmpty(token)) return name;
            return Language.GetString(token);
        }

        public bool RollCrit()
        {
            return Util.CheckRoll(crit, master);
        }

        public void OnSkillActivated(GenericSkill skill)
        {
            if (skill && skill.skillDef && skill.skillDef.cancelSprintingOnActivation) isSprinting = false;
        }

        private void Awake()
        {
            if (!masterObjectValue) SetInventory(GetComponent<Inventory>());
        }

        /// <summary>The component of the type on this object, looked up until one is found.</summary>
        private T Resolve<T>(ref T cached) where T : Component
        {
            if (!cached && gameObject) cached = GetComponent<T>();
            return cached;
        }

        private void OnEnable()
        {
            if (!instancesList.Contains(this)) instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        private void Start()
        {
            if (!masterObjectValue && !inventory) SetInventory(GetComponent<Inventory>());
            RecalculateStats();
            if (healthComponent) healthComponent.health = healthComponent.fullHealth;
            onBodyStartGlobal?.Invoke(this);
        }

        private void FixedUpdate()
        {
            if (NetworkServer.active) UpdateBuffs(Time.fixedDeltaTime);
            if (statsDirty) RecalculateStats();
        }

        private void OnDestroy()
        {
            instancesList.Remove(this);
            SetInventory(null);
            onBodyDestroyGlobal?.Invoke(this);
        }

        private void SetInventory(Inventory newInventory)
        {
            if (subscribedInventory) subscribedInventory.onInventoryChanged -= OnInventoryChanged;
            inventory = newInventory;
            subscribedInventory = newInventory;
            if (newInventory) newInventory.onInventoryChanged += OnInventoryChanged;
            statsDirty = true;
        }

        private void OnInventoryChanged()
        {
            statsDirty = true;
            if (NetworkServer.active)
            {
                SetItemBehaviour<Items.StealBackHealthBehaviour>(DLC4Content.Items.StealBackHealth);
                SetItemBehaviour<Items.ConvertHealingToAttackSpeedBehavior>(DLC4Content.Items.ConvertHealingToAttackSpeed);
            }
            onBodyInventoryChangedGlobal?.Invoke(this);
        }

        /// <summary>Gives the body the item's behaviour while it holds the item, and takes it away after.</summary>
        private void SetItemBehaviour<T>(ItemDef itemDef) where T : MonoBehaviour
        {
            bool held = inventory && inventory.GetItemCountEffective(itemDef) > 0;
            T behaviour = GetComponent<T>();
            if (held && !behaviour) gameObject.AddComponent<T>();
            else if (!held && behaviour) Destroy(behaviour);
        }

        public int GetBuffCount(BuffDef buffDef)
        {
            if (!buffDef) return 0;
            int count;
            buffCounts.TryGetValue(buffDef, out count);
            return count;
        }

        public bool HasBuff(BuffDef buffDef)
        {
            return GetBuffCount(buffDef) > 0;
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (!buffDef) return;
            int count = GetBuffCount(buffDef);
            if (!buffDef.canStack && count > 0) return;
            buffCounts[buffDef] = count + 1;
            statsDirty = true;
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (!buffDef) return;
            int count = GetBuffCount(buffDef);
            if (count <= 0) return;
            if (count == 1) buffCounts.Remove(buffDef);
            else buffCounts[buffDef] = count - 1;
            statsDirty = true;
        }

        /// <summary>
        /// Adds a stack that lasts the given time. A stacking buff gets a new timed stack; a
        /// non-stacking one has its single timer raised to the duration.
        /// </summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef) return;
            if (!buffDef.canStack)
            {
                foreach (TimedBuff timed in timedBuffs)
                {
                    if (timed.buffDef != buffDef) continue;
                    timed.timer = Mathf.Max(timed.timer, duration);
                    return;
                }
            }
            timedBuffs.Add(new TimedBuff { buffIndex = buffDef.buffIndex, timer = duration, buffDef = buffDef });
            AddBuff(buffDef);
        }

        /// <summary>Removes every timed stack of the buff, with the counts those stacks gave.</summary>
        public void ClearTimedBuffs(BuffDef buffDef)
        {
            if (!buffDef) return;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (timedBuffs[i].buffDef != buffDef) continue;
                timedBuffs.RemoveAt(i);
                RemoveBuff(buffDef);
            }
        }

        /// <summary>Counts timed stacks down and removes those whose time has run out.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateBuffs(float deltaTime)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timed = timedBuffs[i];
                timed.timer -= deltaTime;
                if (timed.timer > 0f) continue;
                timedBuffs.RemoveAt(i);
                RemoveBuff(timed.buffDef);
            }
        }

        /// <summary>
        /// Computes the stats from the base and per-level values, then applies items and buffs:
        /// N'kuhana's Favor gives 20 armour, Grace stacks raise attack speed, a brand speeds the
        /// body up, an entangle roots it, and sprinting multiplies the speed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RecalculateStats()
        {
            // Only the items and buffs named above change stats here, while the game's version
            // applies many more. Any other item or buff leaves these numbers at their base and
            // per-level values.
            statsDirty = false;
            float levelBonus = level - 1f;
            int favorCount = 0;
            if (inventory) favorCount = inventory.GetItemCountEffective(DLC4Content.Items.ConvertHealingToAttackSpeed);

            maxHealth = baseMaxHealth + levelMaxHealth * levelBonus;
            regen = baseRegen + levelRegen * levelBonus;
            damage = baseDamage + levelDamage * levelBonus;
            crit = baseCrit + levelCrit * levelBonus;

            armor = baseArmor + levelArmor * levelBonus;
            armor += favorCount > 0 ? 20f : 0f;

            float graceStacks = GetBuffCount(DLC4Content.Buffs.AcoStealBackHealthBuff);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * levelBonus) * (1f + AttackSpeedPerGraceStack * graceStacks);

            float branded = HasBuff(DLC4Content.Buffs.SoulBranded) ? 1f : 0f;
            float moveSpeedMultiplier = 1f + 0.84000003f * branded;
            float speed = (baseMoveSpeed + levelMoveSpeed * levelBonus) * moveSpeedMultiplier;
            if (HasBuff(RoR2Content.Buffs.Entangle)) speed = 0f;
            if (isSprinting) speed *= sprintingSpeedMultiplier;
            moveSpeed = speed;

            if (skillLocator) skillLocator.RecalculateSkills();
            if (healthComponent && healthComponent.health > healthComponent.fullHealth) healthComponent.health = healthComponent.fullHealth;
        }

        private const float AttackSpeedPerGraceStack = 0.01f;
    }
}
