namespace GameFramework
{
    /// <summary>
    /// 特定的城池编号
    /// </summary>
    public static class CityId
    {
        /// <summary>
        /// 无城池
        /// </summary>
        public const short None = 0;
    }
}
