/*
 * Outcomes an adventure can offer, numbered 1 to 7 with None at zero and a Description label on
 * each. The three forget choices differ by the skill tier in their names.
 */
namespace Game.Logic
{
    public enum AdventureChoice
    {
        None = 0,
        [System.ComponentModel.Description("升级武将")]UpgradeGeneral = 1,
        [System.ComponentModel.Description("变幻兵种")]RollArmyType = 2,
        [System.ComponentModel.Description("召唤先将")]RecallDeadGeneral = 3,
        [System.ComponentModel.Description("遗忘低级技能")]ForgetSkill4 = 4,
        [System.ComponentModel.Description("遗忘高级技能")]ForgetSkill8 = 5,
        [System.ComponentModel.Description("遗忘神级技能")]ForgetSkill12 =6,
        [System.ComponentModel.Description("获取500米")]GetFood=7,
    }
}
