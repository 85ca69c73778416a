/*
 * Strategies usable in a fight, numbered 0 to 6 with None as the default. Each member carries a
 * Description label for display.
 */
namespace Game.Logic
{
    public enum FightStrategy
    {
        [System.ComponentModel.Description("无")]None = 0,
        [System.ComponentModel.Description("束缚")]Stop = 1,
        [System.ComponentModel.Description("单挑")]Challenge = 2,
        [System.ComponentModel.Description("强弩")]LongBow = 3,
        [System.ComponentModel.Description("士气向上")]Raise = 4,
        [System.ComponentModel.Description("火箭")] FireArrow = 5,
        [System.ComponentModel.Description("爆炎")] Bomb = 6,
    }
}
