// Stand-in for the game's RoR2.AcolyteBodySwapController (the game is not available here).
using System.Runtime.CompilerServices;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Swaps the Acolyte between her own form and the Anima Harvester (reaper) form: the
    /// visible model, the base armour and the skills in her slots change with the form.
    /// </summary>
    public class AcolyteBodySwapController : MonoBehaviour
    {
        public GameObject acolyteModel;

        /// <summary>The reaper form's skills; its special acts on the "Backpack" machine.</summary>
        public SkillDef reaperPrimarySkill, reaperUtilitySkill, reaperSpecialSkill;

        /// <summary>Base armour of the reaper form.</summary>
        private float baseArmor = 40f;

        private CharacterBody body;
        private float acolyteBaseArmor;
        private bool fieldsCached;

        public bool isReaperForm { get; private set; }

        private void Start()
        {
            CacheFields();
        }

        /// <summary>Remembers the body's own values, restored when she leaves the reaper form.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CacheFields()
        {
            body = GetComponent<CharacterBody>();
            if (!body) return;
            acolyteBaseArmor = body.baseArmor;
            fieldsCached = true;
        }

        /// <summary>Enters the reaper form (true) or returns to her own form (false).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SwapBodyInternal(bool toReaperForm)
        {
            if (!fieldsCached) CacheFields();
            isReaperForm = toReaperForm;
            if (acolyteModel) acolyteModel.SetActive(!toReaperForm);
            if (!body) return;
            body.baseArmor = toReaperForm ? baseArmor : acolyteBaseArmor;
            SkillLocator skills = body.skillLocator;
            if (skills)
            {
                Override(skills.primary, toReaperForm ? reaperPrimarySkill : null, null);
                Override(skills.utility, toReaperForm ? reaperUtilitySkill : null, null);
                Override(skills.special, toReaperForm ? reaperSpecialSkill : null, EntityStateMachine.FindByCustomName(gameObject, "Backpack"));
            }
            body.RecalculateStats();
        }

        private static void Override(GenericSkill slot, SkillDef skill, EntityStateMachine machine)
        {
            if (!slot) return;
            if (skill) slot.SetSkillOverride(skill, machine);
            else slot.UnsetSkillOverride();
        }
    }
}
