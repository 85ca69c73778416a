namespace Game.Logic
{
    //进攻方/防守方
    /// <summary>
    /// The values match BattleSide: Attack is 2 and Defence is 1.
    /// </summary>
    public enum FightSide
    {
        Attacker = 2,
        Defender = 1,
    }
}
