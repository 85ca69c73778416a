/// <summary>
/// 产品功能
/// </summary>
public static class ProductFunction
{
    /// <summary>
    /// 存档
    /// </summary>
    public const int Save_Play = 1;
}
