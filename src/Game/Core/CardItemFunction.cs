namespace Game.Core
{
    /// <summary>
    /// 技能状态的效果
    /// </summary>
    public static class CardItemFunction
    {
        /// <summary>
        /// 伪报
        /// </summary>
        public const short BlockExchangeArmyForAllEnemy = (short)SkillRule.CannotLeave;
    }
}
