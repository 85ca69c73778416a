/*
 * Filters for choosing generals from a list. All is zero and is the default.
 */
namespace Game.Logic
{
    public enum GeneralFilter
    {
        All = 0,
        WithoutLeader = 1,
        Wounded = 2,//受伤
        LoyalCanReward = 3,//忠诚高
        IntelligenceCanStudy = 4,//智力高
        WithoutKing = 5,
    }
}
