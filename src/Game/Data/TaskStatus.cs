/*
 * Byte states of a task, from None at zero through Running, Success and Fail.
 */
namespace Game.Data
{
    public enum TaskStatus : byte
    {
        None = 0,
        [System.ComponentModel.Description("进行中")] Running = 1,
        [System.ComponentModel.Description("成功 ")] Success = 2,
        [System.ComponentModel.Description("失败")] Fail=3,
    }
}
