using System;

namespace Game.Data
{
    [Flags]
    public enum EquipmentGainMethod
    {
        //市场购买
        CityShop=1,
        //战场购买
        BattleShop=2,
        //缴获战利品
        //爆率等于武将级的欲望*1% 难度修正
        General=4,
        //战中搜索
        BattleField=8,
    }
}
