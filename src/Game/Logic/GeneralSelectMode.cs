/*
 * Modes for selecting generals. Single is zero and is the default.
 */
namespace Game.Logic
{
    public enum GeneralSelectMode
    {
        Single=0,
        Multiple=1,
        ArmyAdjust=2,
    }
}
