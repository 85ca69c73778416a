using Game.Logic;

namespace Game.Data
{
    /// <summary>
    /// Stages are numbered in the order a battle moves through them.
    /// </summary>
    public enum BattleStage:byte
    {
        Deployment = 0,//准备阶段
        Starting = 1,//战斗开始
        AttackTurn=2,//进攻方回合
        DefenceTurn=3,//防守方回合
        Finalize=4,//战斗结算 成长
        End=5,//战斗结束
    }
}
