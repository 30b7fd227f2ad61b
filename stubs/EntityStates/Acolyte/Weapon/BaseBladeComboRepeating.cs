// Stand-in for the game's EntityStates.Acolyte.Weapon.BaseBladeComboRepeating (the game is not available here).
using UnityEngine;

namespace EntityStates.Acolyte.Weapon
{
    /// <summary>
    /// A swing that hits hitCount times, spread evenly over its hit window. timesAttacked counts
    /// the hits begun so far and reaches hitCount when the window closes.
    /// </summary>
    public class BaseBladeComboRepeating : BaseBladeCombo
    {
        protected int hitCount = 3;
        protected int timesAttacked;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (hitCount <= 0 || !hasFired || timesAttacked >= hitCount) return;
            float start = attackStartTime * duration;
            float end = attackEndTime * duration;
            int begun = stopwatch >= end || end <= start
                ? hitCount
                : Mathf.Min(hitCount, 1 + Mathf.FloorToInt((stopwatch - start) / ((end - start) / hitCount)));
            if (begun > timesAttacked)
            {
                // Every new hit after the first gets a fresh attack, so targets can be hit again.
                if (timesAttacked > 0) attack = null;
                timesAttacked = begun;
            }
        }
    }
}
