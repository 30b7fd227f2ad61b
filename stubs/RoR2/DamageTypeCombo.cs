// Stand-in for the game's RoR2.DamageTypeCombo (the game is not available here).
namespace RoR2
{
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }

        public static implicit operator DamageTypeCombo(DamageType damageType)
        {
            return new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        }

        public static DamageTypeCombo operator |(DamageTypeCombo combo, DamageType damageType)
        {
            combo.damageType |= damageType;
            return combo;
        }
    }
}
