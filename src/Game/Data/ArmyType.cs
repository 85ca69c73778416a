/*
 * Troop kinds for an army, with None at zero as the default and Description attributes holding
 * display labels.
 */
namespace Game.Data
{
    public enum ArmyType
    {
        [System.ComponentModel.Description("未知")]None = 0,
        [System.ComponentModel.Description("平军")]Plain = 1,
        [System.ComponentModel.Description("山军")]Mountain = 2,
        [System.ComponentModel.Description("水军")]Navy = 3,
    }
}
