/*
 * Kinds of game event, grouped in number blocks. 1 to 14 cover resource, disaster and general
 * events, 21 to 27 cover attacks and intrigue, 30 to 41 cover outcomes, and 89 to 93 cover the
 * Play_ events.
 */
namespace Game.Logic
{
    public enum GameEventType
    {
        GainGold=1,
        GainFood=2,
        Flood=3,
        Drought=4,
        Locust=5,
        Snow=6,
        Riot=7,
        Employment=8,
        MysticalGeneral=9,
        MysticalEquipment=10,
        BattleHero=11,
        Adventure=12,
        NotEnoughSalary=13,
        NoEnoughFood=14,
        AttackPlayerCity = 21,
        AttackOtherCity=22,
        AttackSuccess=23,
        AttackFail=24,
        Sow=25,//挑拔
        Instigate =26,//挑动
        Betray=27,//倒戈

        Extinct=30,
        Win=40,
        Lose=41,

        Play_HeroTrain=89,
        Play_Chao =90,
        Play_TargetKingdom=91,
        Play_BeautyRaise = 92,
        Play_EmperorReturn = 93,
    }
}
