/*
 * Represents one side of a battle. It keeps a list of BattleArmy wrappers alongside Data.Armies,
 * and AddArmy/RemoveArmy update both lists together. Status-filtered views feed the army and force
 * totals. Action points form a corps pool plus a per-army value that is capped by the pool and by
 * each army's skill-based activity. Flee ends the battle in the opponent's favour.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    public class BattleCorps
    {
        private List<BattleArmy> _battleArmies;
        /// <summary>
        /// FromCity is captured once from the leader general's city and does not follow later
        /// changes.
        /// </summary>
        public BattleCorps(Battle battle, BattleCorpsData data)
        {
            Battle = battle;
            Data = data;
            FromCity = data.Leader.General.GetCity();

            _battleArmies = new List<BattleArmy>();
            RegenerateArmy();
        }

        /// <summary>
        /// Discards the existing wrappers, so wrapper-only state such as Marked, Selected and
        /// TargetArmy resets. KeepDataSafe runs on each record before it is wrapped.
        /// </summary>
        public void RegenerateArmy()
        {
            _battleArmies.Clear();
            foreach (BattleArmyData armyData in Data.Armies)
            {
                armyData.KeepDataSafe();
                _battleArmies.Add(new BattleArmy(this, armyData));
            }
        }

        public void AddArmy(BattleArmy army)
        {
            _battleArmies.Add(army);
            Data.Armies.Add(army.Data);
        }

        public void RemoveArmy(BattleArmy army)
        {
            // The wrapper list matches by BattleArmy.Equals, which compares the general. The data
            // list matches by BattleArmyData's own equality.
            _battleArmies.Remove(army);
            Data.Armies.Remove(army.Data);
        }

        public BattleCorpsData Data { get; private set; }
        public Battle Battle { get; private set; }
        public City FromCity { get; private set; }
        public Kingdom Kingdom { get { return Data.Leader.General.GetKingdom(); } }
        public int Food
        {
            get { return Data.Food; }
            set { Data.Food = value; }
        }
        public int Gold
        {
            get { return Data.Gold; }
            set { Data.Gold = value; }
        }
        public short ActionPoint
        {
            get { return Data.ActionPoint; }
            set { Data.ActionPoint = value; }
        }
        public BattleCorps OppenontCorps
        {
            get { return Battle.GetCorpsBySide(Side == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack); }
        }

        public BattleArmy Leader
        {
            // First() throws InvalidOperationException if no army is flagged leader. Hidden armies
            // count.
            get { return _battleArmies.Where(a => a.IsLeader).First(); }
        }

        /// <summary>
        /// With statuses Active, Dead and Hidden, AllArmies has 2 entries, ActiveArmies 1 and
        /// LoseArmies 1. LoseArmies is every army that is neither active nor hidden.
        /// </summary>
        public BattleArmy[] AllArmies
        {
            get { return _battleArmies.Where(a => a.Status != BattleArmyStatus.Hidden).ToArray(); }
        }

        public BattleArmy[] ActiveArmies
        {
            get { return _battleArmies.Where(a => a.Status == BattleArmyStatus.Active).ToArray(); }

        }

        public BattleArmy[] LoseArmies
        {
            get { return _battleArmies.Where(a => a.Status != BattleArmyStatus.Active && a.Status != BattleArmyStatus.Hidden).ToArray(); }
        }
        public BattleSide Side { get { return Data.Side; } }

        /// <summary>
        /// A corps is AI-controlled when its side matches the battle's AISide.
        /// </summary>
        public bool IsAI { get { return Side == Battle.AISide; } }

        public int TotalArmy
        {
            get
            {
                return AllArmies.Sum(g => g.General.Army);
            }
        }
        public int TotalActiveArmy
        {
            get
            {
                return ActiveArmies.Sum(g => g.General.Army);
            }
        }

        public int LeftForce
        {
            get
            {
                return ActiveArmies.Sum(g => g.General.Data.ForceScore);
            }
        }

        /// <summary>
        /// Includes hidden armies, unlike AllArmies.
        /// </summary>
        public GeneralWrapper[] Generals { get { return _battleArmies.Select(a => a.General).ToArray(); } }

        /// <summary>
        /// Returns the existing army for a general already in the corps, so repeated joins add
        /// nothing.
        /// </summary>
        public BattleArmy Join(General general)
        {
            BattleArmy army = _battleArmies.FirstOrDefault(a => a.General.Data == general);
            if (army == null)
            {
                BattleArmyData data = new BattleArmyData(general.Id, false);
                BattleArmy battleArmy = new BattleArmy(this, data);
                AddArmy(battleArmy);
                return battleArmy;
            }
            return army;
        }

        public BattleArmy GetArmyByGeneralId(int generalId)
        {
            return _battleArmies.FirstOrDefault(a => a.General.Data.Id == generalId);
        }

        /// <summary>
        /// Only active armies flee. The opposite side is then set as winner and the battle moves
        /// straight to Finalize.
        /// </summary>
        public void Flee(City city = null)
        {
            foreach (BattleArmy army in ActiveArmies)
            {
                army.Flee(city);
            }

            Battle.WinSide = Side == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack;
            Battle.Stage = BattleStage.Finalize;
        }

        /// <summary>
        /// Only active armies are dismissed, so fled, dead, captured and hidden armies keep their
        /// status.
        /// </summary>
        public void Dismiss()
        {
            foreach (BattleArmy army in _battleArmies)
            {
                if (army.Status == BattleArmyStatus.Active)
                {
                    army.Dismiss();
                }
            }
        }

        /// <summary>
        /// No food is consumed on date 0. Soldiers standing on castle terrain are left out. For
        /// example, with 5000 active soldiers and 2000 of them in a castle, the cost is computed
        /// for 3000. The result is clamped to 0..99999.
        /// </summary>
        public void CostDailyFood()
        {
            if (Battle.Date > 0)
            {
                int armyInCastle = ActiveArmies.Where(a => a.Terrain == TerrainType.Castle).Sum(a => a.General.Army);
                Food = GameMath.Clamp(Food - CoreMethod.Battle_DailyArmyFood(TotalActiveArmy - armyInCastle), 0, 99999);
            }
        }

        public void ResetActionPoint()
        {
            // The base pool from CoreMethod may be changed by skills through the ref parameter
            // before it is stored.
            short actionPoint = CoreMethod.Battle_ActionPoint(this);
            SkillLogic.ApplyBattleActionPoint(this, ref actionPoint);
            ActionPoint = actionPoint;

            foreach (BattleArmy battleArmy in ActiveArmies)
            {
                // Each active army starts at the smaller of the corps pool and its skill-based
                // activity.
                battleArmy.ActionPoint = (short)GameMath.Min(ActionPoint,
                    SkillLogic.ApplyBattleArmyActivity(battleArmy));
            }
        }

        /// <summary>
        /// For example, with a pool of 10, the acting army at 6 and a spend of 4, the pool becomes
        /// 6 and the acting army 2. Another army at 8 with activity 9 drops to 6. The acting army
        /// is only reduced, not re-capped by the pool.
        /// </summary>
        public void SpendActionPoint(BattleArmy actionArmy, int point)
        {
            ActionPoint = (short)GameMath.Clamp(ActionPoint - point, 0, 99999);
            foreach (BattleArmy battleArmy in ActiveArmies)
            {
                if (battleArmy == actionArmy)
                {
                    battleArmy.ActionPoint = (short)GameMath.Clamp(battleArmy.ActionPoint - point, 0, 99999);
                }
                else
                {
                    battleArmy.ActionPoint = (short)GameMath.Min(battleArmy.ActionPoint, ActionPoint,
                        SkillLogic.ApplyBattleArmyActivity(battleArmy));
                }

            }
        }

        /// <summary>
        /// Collects only from active armies, in army order.
        /// </summary>
        public BattleDelayStrategy[] GetDelayStrateges(BattleDelayStrategyType type)
        {
            List<BattleDelayStrategy> strategies = new List<BattleDelayStrategy>();
            foreach (BattleArmy army in ActiveArmies)
            {
                strategies.AddRange(army.GetDelayStrategies(type));
            }
            return strategies.ToArray();
        }

        /// <summary>
        /// Clears the id from active armies only, so inactive armies keep theirs.
        /// </summary>
        public void ClearDelayStrategy(string id)
        {
            foreach (BattleArmy army in ActiveArmies)
            {
                army.ClearDelayStrategy(id);
            }
        }
    }
}
