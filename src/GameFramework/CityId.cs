namespace GameFramework
{
    /// <summary>
    /// 特定的城池编号
    /// </summary>
    public static class CityId
    {
        /// <summary>
        /// 无城池：city id 0 refers to no city.
        /// </summary>
        public const short None = 0;
    }
}
