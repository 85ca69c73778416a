/// <summary>
/// Display modes, from Normal at zero through Min, FullScreen and Mobile.
/// </summary>
public enum ScreenMode
{
    Normal = 0,
    Min = 1,
    FullScreen = 2,
    Mobile = 3,
}
