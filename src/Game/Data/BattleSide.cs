/*
 * Byte enum for the side an army fights on: None 0, Defence 1, Attack 2.
 */
namespace Game.Data
{
    public enum BattleSide : byte
    {
        None = 0,
        Defence=1,
        Attack=2,
    }
}
