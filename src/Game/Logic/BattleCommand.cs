/*
 * Commands a unit can be given in battle. Ordinary actions use 1 to 5 and facility actions start
 * at 11, so 6 to 10 name no member.
 */
namespace Game.Logic
{
    /// <summary>
    /// No member is zero, so a default value matches no command.
    /// </summary>
    public enum BattleCommand
    {
        [System.ComponentModel.Description("移动")] Move = 1,
        [System.ComponentModel.Description("攻击")] Attack = 2,
        [System.ComponentModel.Description("策略")] Strategy = 3,
        [System.ComponentModel.Description("待机")] Wait = 4,
        [System.ComponentModel.Description("撤退")] Flee = 5,

        [System.ComponentModel.Description("武器店")] Shop = 11,//商人
        [System.ComponentModel.Description("医院")] Hospital = 12,//治疗士
        [System.ComponentModel.Description("学校")] School = 13,//训练师
        [System.ComponentModel.Description("搜索")] Search = 14,
    }
}
