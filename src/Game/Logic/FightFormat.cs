namespace Game.Logic
{
    public enum FightFormat
    {
        /// <summary>
        /// Starts at 1.
        /// </summary>
        Snake=1,//长蛇阵
        Goose=2,//鹤翼阵
        Taper=3,
        Fish=4,//飞鱼阵
        Castle=5,
    }
}
