namespace GameFramework
{
    /// <summary>
    /// 特定的势力编号
    /// </summary>
    public static class KingdomId
    {
        /// <summary>
        /// 无主
        /// </summary>
        public const short Neutral = 0;
    }
}
