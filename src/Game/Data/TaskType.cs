/*
 * Byte-typed kinds of task numbered 1 to 4, with None at zero and a Description label on every
 * other member.
 */
namespace Game.Data
{
    public enum TaskType : byte
    {
        None = 0,
        [System.ComponentModel.Description("救援武将")] RescueGeneral = 1,
        [System.ComponentModel.Description("寻找武将")] SearchGeneral = 2,
        [System.ComponentModel.Description("讨伐武将")] FightGeneral = 3,
        [System.ComponentModel.Description("寻找装备")] PurchaseEquipment = 4,
    }
}
