/*
 * Kinds of diplomacy between kingdoms. Only Alliance, valued 1, exists, and there is no zero
 * member.
 */
namespace Game.Data
{
    public enum KingdomDiplomacyType
    {
        Alliance = 1,//同盟
    }
}
