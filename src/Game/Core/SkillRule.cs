namespace Game.Core
{
    /// <summary>
    /// 规则技能
    /// </summary>
    public enum SkillRule : short
    {
        /// <summary>
        /// 无视包围
        /// </summary>
        Skip_Zoc = 47,
        /// <summary>
        /// 伪报的效果
        /// </summary>
        CannotLeave = 64,
    }
}
