namespace Game.Data
{
    public enum BattleSide : byte
    {
        /// <summary>
        /// Defence (1) and Attack (2) match FightSide and DuelSide.
        /// </summary>
        None = 0,
        Defence=1,
        Attack=2,
    }
}
