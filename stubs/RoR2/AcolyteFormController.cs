// Stand-in for the game's RoR2.AcolyteFormController (the game is not available here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The Acolyte's form state: echo form, the transformation in progress, her souls, and the
    /// share of damage dealt in the reaper form that comes back as regainable health.
    /// </summary>
    public class AcolyteFormController : MonoBehaviour
    {
        public bool isEchoForm;
        public bool inTransformation;
        public float regainPercentOfDealtDamageReaper = 0.05f;

        private readonly List<ExtractedSoulController> extractedSouls = new List<ExtractedSoulController>();
        private int souls;

        private void OnEnable()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private void OnDisable()
        {
            GlobalEventManager.onServerDamageDealt -= OnServerDamageDealt;
        }

        public void AddSouls(int count)
        {
            if (count > 0) souls += count;
        }

        public void AddExtractedSoul(ExtractedSoulController soul)
        {
            extractedSouls.RemoveAll(existing => !existing);
            if (soul && !extractedSouls.Contains(soul)) extractedSouls.Add(soul);
        }

        private void OnServerDamageDealt(DamageReport report)
        {
            CharacterBody body = GetComponent<CharacterBody>();
            AcolyteBodySwapController swap = GetComponent<AcolyteBodySwapController>();
            if (report == null || !body || report.attackerBody != body || !swap || !swap.isReaperForm) return;
            if (!body.healthComponent || regainPercentOfDealtDamageReaper <= 0f) return;
            body.healthComponent.GrantRegainableHealthServer(report.damageDealt * regainPercentOfDealtDamageReaper);
        }
    }
}
