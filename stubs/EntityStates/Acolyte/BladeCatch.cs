// Stand-in for the game's EntityStates.Acolyte.BladeCatch and JavelinCatch (the game is not available here).
using UnityEngine;

namespace EntityStates.Acolyte
{
    /// <summary>
    /// Catching the thrown blade at the end of a dash.
    /// </summary>
    public class BladeCatch : BaseState
    {
        public string hitBoxGroupName = "BladeCatch";
        public GameObject swingEffectPrefab;
        public string swingEffectMuzzleString;
        public string enterSoundString;
        public string attackSoundString;
        public float duration = 0.3f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }
    }

    /// <summary>
    /// Catching the thrown javelin at the end of a dash.
    /// </summary>
    public class JavelinCatch : BaseState
    {
        public string attackSoundString;
        public float duration = 0.3f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }
    }
}
