// Stand-in for the game's EntityStates.BaseState (the game is not available here).
namespace EntityStates
{
    /// <summary>
    /// A state that reads the body's combat stats on entry.
    /// </summary>
    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f;
        protected float damageStat;
        protected float moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }
    }
}
