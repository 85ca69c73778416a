/*
 * Rewards a task can give. After GainGeneral at 1 the members number on implicitly, so GainSkill8
 * is 4.
 */
namespace Game.Data
{
    public enum TaskReward:byte
    {
        None = 0,//无
        [System.ComponentModel.Description("获得武将")]GainGeneral=1,//召募武将
        [System.ComponentModel.Description("获得装备")]GainEquipment,
        [System.ComponentModel.Description("获得4级技能")]GainSkill4,
        [System.ComponentModel.Description("获得8级技能")]GainSkill8,
    }
}
