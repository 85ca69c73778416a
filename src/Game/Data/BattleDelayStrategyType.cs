/*
 * Byte-sized kinds of delayed battle strategy effect, with None as zero.
 */
namespace Game.Data
{
    public enum BattleDelayStrategyType:byte
    {
        None=0,
        Trigger=1,//antiDebuff
        Debuff=2,//减益
        Buff=3,
    }

    
}
