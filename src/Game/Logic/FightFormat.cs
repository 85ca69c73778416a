namespace Game.Logic
{
    /// <summary>
    /// Starts at 1.
    /// </summary>
    public enum FightFormat
    {
        Snake=1,//长蛇阵
        Goose=2,//鹤翼阵
        Taper=3,
        Fish=4,//飞鱼阵
        Castle=5,
    }
}
