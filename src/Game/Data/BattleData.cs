/*
 * Holds one battle's state: which side the player is on, both corps, stage, turn counter,
 * castle-fight marker and a task id. The target city is kept only as an id and is looked up
 * through GameData on every read of TargetCity.
 */
using System;

namespace Game.Data
{
    /// <summary>
    /// 战斗数据
    /// </summary>
    [Serializable]
    public class BattleData
    {
        private short _targetCityId;
        public BattleData(BattleSide playerSide, BattleCorpsData attacker, BattleCorpsData defender, short targetCityId)
        {
            this.PlayerSide = playerSide;
            this.Attacker = attacker;
            this.Defender = defender;
            this._targetCityId = targetCityId;
            // Every new battle starts in Deployment, at turn 0 and outside the castle.
            this.Stage = BattleStage.Deployment;
            this.Turn = 0;
            this.CastleFight = 0;
        }

        public BattleSide PlayerSide { get; private set; }
        public BattleCorpsData Attacker { get; private set; }
        public BattleCorpsData Defender { get; private set; }
        public BattleStage Stage { get; set; }
        /// <summary>
        /// 回合
        /// </summary>
        public short Turn { get; set; }
        /// <summary>
        /// 表示进入了城中进行攻城战
        /// </summary>
        public short CastleFight { get; set; }

        public City TargetCity { get { return GameData.GetCityById(_targetCityId); } }

        public int TaskId { get; set; }
    }
}
