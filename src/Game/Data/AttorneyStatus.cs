namespace Game.UI
{
    /// <summary>
    /// 委任状的状态
    /// </summary>
    public enum AttorneyStatus
    {
        /// <summary>
        /// 空委任：no command is delegated yet.
        /// </summary>
        Empty = 0,
    }
}
