namespace Game.Logic
{
    /// <summary>
    /// Stored as a short. None is -1, so 0 can be SelectOrder. Steps are grouped by tens: cities
    /// (10s, 20s), generals (30s, 40s), goods (50s), equipment (60s), diplomacy (70s), battle
    /// (80s), and the flow steps Confirmation, Processing and Result (90 to 92), with Save and Exit
    /// at 98 and 99.
    /// </summary>
    public enum CommandStep : short
    {
        None=-1,
        SelectOrder=0,
        //是己方城市
        SelectSelfCity = 10,
        //己方城市,且有一个城市与本城相连
        SelectSelfConnectedCity = 11,
        //己方城市但不是本城
        SelectSelfCityWithoutSelf =12,
        //未知或敌对城市
        SelectOtherCity = 20,
        //未知或敌对城市,且有一个城市与本城相连/有守将
        SelectAttackableCity = 21,
        //非己方势力的城市
        SelectOtherKingdomCity = 22,
        //非己方势力的城市,且有一个城市与本城相连
        SelectOtherKingdomConnectedCity = 23,
        //己方武将
        SelectSelfGeneral=30,
        //己方多名武将
        SelectSelfGenerals = 31,
        //己方有军队的武将
        SelectSelfGeneralWithArmy = 32,
        //己方将领
        SelectSelfLeaderForArmy = 33,
        //己方武将除已选择的
        SelectSelfOtherGeneral = 34,
        //非己方势力的武将
        SelectOtherGeneral=40,
        //选择钱和粮
        SelectGoldFood=50,
        //选择钱
        SelectGold=51,
        //选择粮
        SelectFood=52,
        //选择道具
        SelectTreasure=53,
        /// <summary>
        /// Selects gold, food and an item together.
        /// </summary>
        SelectGoldFoodTreasure=54,
        //选择装备
        SelectEquipment=60,
        //交换装备
        ExchangeEquipment=61,
        //冒险
        Adventure=62,
        //召募
        SelectRecruiment=70,
        //选择势力
        SelectKingdom=71,
        //选择说客
        SelectAttorney=72,
        //选择处理结果
        SelectHandleResult=80,
        //选择战争开始
        SelectStartBattle=81,
        //开始单挑
        StartDuel=82,
        //提醒
        Confirmation=90,
        //处理中
        Processing=91,
        //执行结果
        Result=92,
        //存档
        Save=98,
        Exit=99,
    }
}
