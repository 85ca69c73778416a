namespace Game.Logic
{
    public enum GeneralSelectMode
    {
        /// <summary>
        /// Multiple allows picking several generals at once.
        /// </summary>
        Single=0,
        Multiple=1,
        ArmyAdjust=2,
    }
}
