namespace Game.Core
{
    /// <summary>
    /// 规则技能：the ids of the skills that the battle rules check by name.
    /// </summary>
    public enum SkillRule : short
    {
        /// <summary>
        /// 无视包围：the army may move while an enemy stands next to it (BattleFieldLogic.FindPathForRange).
        /// </summary>
        Skip_Zoc = 47,
        /// <summary>
        /// 伪报的效果：the debuff that skill 64 leaves on a target of a successful False strategy.
        /// </summary>
        CannotLeave = 64,
    }
}
