/// <summary>
/// 产品功能：the function ids that SecurityHelper.InFunctions checks.
/// </summary>
public static class ProductFunction
{
    /// <summary>
    /// 存档：saving a game (GameData.SaveGamePlay checks function 1).
    /// </summary>
    public const int Save_Play = 1;
}
