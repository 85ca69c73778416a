namespace GameFramework
{
    /// <summary>
    /// 特定的势力编号
    /// </summary>
    public static class KingdomId
    {
        /// <summary>
        /// 无主：a city with kingdom id 0 belongs to no kingdom.
        /// </summary>
        public const short Neutral = 0;
    }
}
