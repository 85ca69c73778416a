/*
 * Byte enum for a general's sex. None is zero and has no label.
 */
namespace Game.Data
{
    public enum GeneralSex : byte
    {
        None = 0,
        [System.ComponentModel.Description("英雄")] Man = 1,
        [System.ComponentModel.Description("美女")] Woman = 2,
    }
}
