namespace Game.UI
{
    /// <summary>
    /// 委任状的状态
    /// </summary>
    public static class AttorneyStatus
    {
        /// <summary>
        /// 空委任
        /// </summary>
        public const int Empty = 0;
    }
}
