// Stand-in for the game's RoR2.AcolyteBodySwapController (the game is not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Swaps the Acolyte between her own form and the Anima Harvester (reaper) form: the
    /// visible model and the base armour change with the form.
    /// </summary>
    public class AcolyteBodySwapController : MonoBehaviour
    {
        public GameObject acolyteModel;

        /// <summary>Base armour of the reaper form.</summary>
        private float baseArmor = 60f;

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
            body.RecalculateStats();
        }
    }
}
