/*
 * Equipment categories stored as a byte. All at zero has no Description label, unlike the four
 * named kinds.
 */
namespace Game.Data
{
    public enum EquipmentType : byte
    {
        All = 0,
        [System.ComponentModel.Description("剑")] Sword = 1,
        [System.ComponentModel.Description("刀")] Blade = 2,
        [System.ComponentModel.Description("枪")] Spear = 3,
        [System.ComponentModel.Description("甲")] Armor = 4,
    }
}
