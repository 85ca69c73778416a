namespace Game.Data
{
    public enum KingdomDiplomacyType
    {
        /// <summary>
        /// Only alliance is defined so far.
        /// </summary>
        Alliance = 1,//同盟
    }
}
