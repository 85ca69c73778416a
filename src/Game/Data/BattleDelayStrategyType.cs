namespace Game.Data
{
    public enum BattleDelayStrategyType:byte
    {
        None=0,
        /// <summary>
        /// Stored as a byte. None (0) means no delayed effect.
        /// </summary>
        Trigger=1,//antiDebuff
        Debuff=2,//减益
        Buff=3,
    }

    
}
