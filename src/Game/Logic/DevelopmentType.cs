/*
 * City development categories numbered 0 to 3, with Farm as the default.
 */
namespace Game.Logic
{
    public enum DevelopmentType
    {
        Farm = 0,
        Commerial = 1,
        Population = 2,
        AntiDisaster = 3,//治安
    }
}
