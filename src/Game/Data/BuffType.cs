/*
 * Byte enums that classify a buff's effect and the source of the buff, each with None at zero.
 */
namespace Game.Data
{
    public enum BuffType:byte
    {
        None=0,
        Self=1,
        Buff=2,
        Debuff=3,
    }

    public enum BuffSource : byte
    {
        None = 0,
        Skill=1,
        Equipment=2,
    }
}
