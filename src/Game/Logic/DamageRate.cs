/*
 * Holds percentage and flat modifiers for damage and hit chance. The attack side raises damage by
 * a percent, may double it on a critical roll and adds a flat value. The defence side lowers it by
 * a percent, may zero it on a dodge and subtracts a flat value. Damage is clamped to 0..99999 and
 * hit rates to 0..100.
 */
namespace Game.Logic
{
    public class DamageRate
    {
        public DamageRate()
        {
            AttackRate = 0;
            DefenceRate = 0;
            CriticalRate = 0;
            DodgeRate = 0;

            AttackHitRate = DefenceHitRate = 0;
        }

        public int AttackRate { get; set; }

        /// <summary>
        /// Not set by the constructor, so it and DefenceValue start at 0.
        /// </summary>
        public int AttackValue { get; set; }

        public int DefenceRate { get; set; }

        public int DefenceValue { get; set; }

        public int CriticalRate { get; set; }

        public int DodgeRate { get; set; }

        public int AttackHitRate { get; set; }

        public int DefenceHitRate { get; set; }

        public int CalAttackDamage(int damage)
        {
            damage = GameMath.UpdateByPercent(damage, AttackRate);
            if (GameMath.Rate(CriticalRate, 100))
            {
                damage *= 2;
            }
            // Added after the critical doubling, so a critical never doubles the flat bonus.
            damage += AttackValue;
            return GameMath.Clamp(damage, 0, 99999);
        }

        public int CalDefenceDamage(int damage)
        {
            damage = GameMath.UpdateByPercent(damage, -DefenceRate);
            if (GameMath.Rate(DodgeRate, 100))
            {
                damage = 0;
            }
            // A dodge still has DefenceValue subtracted from zero, and the clamp then brings the
            // result back to 0.
            damage -= DefenceValue;
            return GameMath.Clamp(damage, 0, 99999);
        }

        public int CalAttackHitRate(int hitRate)
        {
            return GameMath.Clamp(hitRate + AttackHitRate, 0, 100);
        }

        public int CalDefenceHitRate(int hitRate)
        {
            return GameMath.Clamp(hitRate - DefenceHitRate, 0, 100);
        }
    }
}
