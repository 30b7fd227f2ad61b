// Stand-in for the game's RoR2.Skills.SkillDef (the game is not available here).
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    /// <summary>
    /// Static description of a skill: its text tokens, the state it starts, and its stock and
    /// cooldown rules. A skill slot (<see cref="GenericSkill"/>) reads these values.
    /// </summary>
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens;

        public SerializableEntityStateType activationState;

        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool attackSpeedBuffsRestockSpeed;
        public bool resetCooldownTimerOnUse;
        public bool isCooldownBlockedUntilManuallyReset;
        public bool beginSkillCooldownOnSkillEnd;
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting;
        public bool suppressSkillActivation;
    }
}
