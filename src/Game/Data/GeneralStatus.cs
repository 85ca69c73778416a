/*
 * Two enums for generals: a status with one-character Description labels, and a byte-typed start
 * method with labels.
 */
namespace Game.Data
{
    /// <summary>
    /// The values jump from 3 to 9, so the numbers 4 to 8 name no member.
    /// </summary>
    public enum GeneralStatus
    {
        [System.ComponentModel.Description("未")] NotStart = 0,
        [System.ComponentModel.Description("仕")] Employed = 1,
        [System.ComponentModel.Description("待")] Started = 2,
        [System.ComponentModel.Description("野")] Dismissed = 3,
        [System.ComponentModel.Description("死")] Dead = 9,
        [System.ComponentModel.Description("隐")] Hidden = 10,
    }

    /// <summary>
    /// Any is zero, so an unset start method reads as Any.
    /// </summary>
    public enum GeneralStartMethod : byte
    {
        [System.ComponentModel.Description("任意")]Any = 0,
        [System.ComponentModel.Description("跟随")]Folllow = 1,
        [System.ComponentModel.Description("说服")]Persuade = 2,
        [System.ComponentModel.Description("加盟")]Join=3,
        [System.ComponentModel.Description("特殊")]Special = 4,
        [System.ComponentModel.Description("战场")] BattleField = 5,
    }
}
