// Stand-in for the game's RoR2.AcolyteFormController (the game is not available here).
using System.Collections.Generic;
using EntityStates.Acolyte.Backpack;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The Acolyte's form state: echo form, the transformation in progress, her souls
    /// (Convictions), and the share of damage dealt in the reaper form that comes back as
    /// regainable health. At <see cref="soulsForLitany"/> Convictions she invokes her Litany: the
    /// "Backpack" machine enters BackpackActivate, which leads into the reaper form.
    /// </summary>
    public class AcolyteFormController : MonoBehaviour
    {
        private const int soulsForLitany = 7;

        public bool isEchoForm;
        public bool inTransformation;
        public float regainPercentOfDealtDamageReaper = 0.05f;

        private readonly List<ExtractedSoulController> extractedSouls = new List<ExtractedSoulController>();
        /// <summary>Her souls (Convictions).</summary>
        public int souls { get; private set; }

        private void OnEnable()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private void OnDisable()
        {
            GlobalEventManager.onServerDamageDealt -= OnServerDamageDealt;
        }

        /// <summary>
        /// Gains Convictions, up to the Litany's count; outside a transformation, reaching it
        /// spends them and invokes the Litany.
        /// </summary>
        public void AddSouls(int count)
        {
            if (count <= 0) return;
            souls = Mathf.Min(soulsForLitany, souls + count);
            if (souls < soulsForLitany || inTransformation) return;
            EntityStateMachine backpack = EntityStateMachine.FindByCustomName(gameObject, "Backpack");
            if (!backpack) return;
            souls = 0;
            inTransformation = true;
            backpack.SetNextState(new BackpackActivate());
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
