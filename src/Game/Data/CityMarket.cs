/*
 * Kinds of city facility as uint values, each with a one-character Description label; the values
 * are not in declaration order.
 */
namespace Game.Data
{
    public enum CityMarket : uint
    {
        [System.ComponentModel.Description("武")] WeaponHouse = 87,
        [System.ComponentModel.Description("学")] School = 90,
        [System.ComponentModel.Description("医")] Hospital = 89,
        [System.ComponentModel.Description("市")] Market = 83,
    }
}
