/*
 * Wraps one BattleArmyData record together with its owning BattleCorps. Nearly all properties read
 * and write Data, so the battle state lives in the data object, while Marked, Selected, AIStatus,
 * AIStrategy, TargetArmy and Destination live only on the wrapper. Status changes and real moves
 * call SkillLogic hooks so skills can react. The general is wrapped once at construction from the
 * data's general, its buffs and the corps' AI flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    public class BattleArmy : IEquatable<BattleArmy> 
    {
        public BattleArmy(BattleCorps corps, BattleArmyData data)
        {
            Corps = corps;
            Data = data;
            Selected = false;
            Marked = false;
            General = new GeneralWrapper(data.General, data.Buffs, corps.IsAI);
        }

        public BattleArmyData Data { get; private set; }
        public BattleCorps Corps { get; private set; }
        public BattleArmyStatus Status 
        { 
            get { return Data.Status; }
            // The setter is private, so status changes go through Flee, Dismiss, Die, Capture,
            // Hide and SetActive. Each assignment stores the value first and then runs
            // ApplyBattleArmyStatusChange, even when the status is unchanged.
            private set 
            {
                Data.Status = value;
                SkillLogic.ApplyBattleArmyStatusChange(this);
            }
        }
        public GeneralWrapper General { get; private set; }
        public bool IsLeader
        {
            get { return Data.IsLeader; }
            set { Data.IsLeader = value; }
        }
        public Point Location
        {
            get { return Data.Location; }
            set 
            {
                // Hooks run only on a real change, and only when a previous location existed, so
                // the first placement from null runs no after-move skills.
                if (Data.Location != value)
                {
                    Point oldLocation = Data.Location;
                    Data.Location = value;
                    if (oldLocation != null)
                    {
                        SkillLogic.ApplyBattleArmySkillAfterMove(this, oldLocation);
                    }
                }
            }
        }
        public bool CanFlee
        {
            get { return Data.CanFlee; }
            set { Data.CanFlee = value; }
        }
        public bool CanAttack
        {
            get { return Data.CanAttack; }
            set { Data.CanAttack = value; }
        }
        public short ActionPoint
        {
            get { return Data.ActionPoint; }
            set{ Data.ActionPoint = value; }
        }
        public ushort Priority
        {
            get { return Data.Priority; }
            set { Data.Priority = value; }
        }

        private List<BattleDelayStrategy> DelayStrategies
        {
            get { return Data.DelayStrategies; }
        }

        public int OriginalArmy
        {
            get { return Data.OriginalArmy; }
        }

        public bool Marked { get; set; }
        public bool Selected { get; set; }
        public BattleAICommand AICommand 
        {
            get { return this.Data.AICommand; }
            set { this.Data.AICommand = value; }
        }
        public BattleAIStatus AIStatus { get; set; }
        public BattleStrategy AIStrategy { get; set; }
        public BattleArmy TargetArmy { get; set; }

        public PathSpot Destination { get; set; }

        public short LastFightGeneralId
        {
            get { return Data.LastFightGeneralId; }
            set { Data.LastFightGeneralId = value; }
        }

        public City FleeCity
        {
            get { return GameData.GetCityById(Data.FleeCityId); }
            // Clearing stores city id 0, and the getter resolves whatever id is stored through
            // GameData.
            set { Data.FleeCityId = (value == null) ? (short)0 : value.Id; }
        }


        /// <summary>
        /// A general with 0 stamina is lifted to 1 before fleeing. A null city keeps any FleeCity
        /// already set.
        /// </summary>
        public void Flee(City city = null)
        {
            if (General.CurrentStamina == 0)
            {
                General.CurrentStamina = 1;
            }
            if (city != null)
            {
                FleeCity = city;
            }
            Status = BattleArmyStatus.Flee;
        }

        public void Dismiss()
        {
            Status = BattleArmyStatus.Dismiss;
        }

        public void Die()
        {
            Status = BattleArmyStatus.Dead;
        }

        public void Capture()
        {
            Status = BattleArmyStatus.Captured;
        }

        public void Hide()
        {
            Status = BattleArmyStatus.Hidden;
        }
        public void SetActive()
        {
            Status = BattleArmyStatus.Active;
        }

        /// <summary>
        /// Removal must use the old Corps reference before it is reassigned. RemoveArmy and AddArmy
        /// each update both the wrapper list and the data list.
        /// </summary>
        public void ChangeCorps(BattleCorps corps)
        {
            Corps.RemoveArmy(this);
            corps.AddArmy(this);
            Corps = corps;
        }

        public TerrainType Terrain
        {
            // The terrain comes from the corps' battle field at this army's current location.
            get { return Corps.Battle.BattleField.GetTerrainByPoint(Location); }
        }

        /// <summary>
        /// Equality is by general data only. List&lt;BattleArmy&gt;.Remove and Contains use this
        /// through the default comparer, so two wrappers for the same general match.
        /// </summary>
        public bool Equals(BattleArmy other)
        {
            return this.General.Data.Equals(other.General.Data);
        }

        /// <summary>
        /// Three pairings give the advantage: Mountain on mountain or forest, Navy on river, and
        /// Plain on plain. Every other army type returns false.
        /// </summary>
        public bool InAdvantageTerrain(TerrainType fightTerrain)
        {
            return (General.Data.ArmyType == ArmyType.Mountain
                && (fightTerrain == TerrainType.Mounain || fightTerrain == TerrainType.Forest))
                || (General.Data.ArmyType == ArmyType.Navy
                && fightTerrain == TerrainType.River)
                || (General.Data.ArmyType == ArmyType.Plain
                && fightTerrain == TerrainType.Plain);
        }

        /// <summary>
        /// The current leader is cleared before this army is set, so if this army is already the
        /// leader it ends up leader again. Corps.Leader uses First(), so a leader must exist.
        /// </summary>
        public void BecomeLeader()
        {
            Corps.Leader.IsLeader = false;
            IsLeader = true;
        }

        /// <summary>
        /// The corps deducts the points from its shared pool and from this army, then caps its
        /// other armies.
        /// </summary>
        public void SpendActionPoint(int point)
        {
            Corps.SpendActionPoint(this, point);
        }

        public BattleDelayStrategy GetDelayStrategy(BattleDelayStrategyType type)
        {
            return this.Data.DelayStrategies.Where(d => d.Type == type).FirstOrDefault();
        }

        public BattleDelayStrategy[] GetDelayStrategies(BattleDelayStrategyType type)
        {
            return this.Data.DelayStrategies.Where(d => d.Type == type).ToArray();
        }

        public void AddDelayStrategy(BattleDelayStrategy delayDamage)
        {
            // A Debuff replaces any existing entry with the same Strategy, so each debuff strategy
            // exists once. Other types stack.
            if (delayDamage.Type == BattleDelayStrategyType.Debuff)
            {
                this.Data.DelayStrategies.RemoveAll(d => d.Strategy == delayDamage.Strategy);
            }
            this.Data.DelayStrategies.Add(delayDamage);
        }

        public void ClearDelayStrategy(string id)
        {
            // Removes every entry with this id, not only the first.
            this.Data.DelayStrategies.RemoveAll(d => d.Id == id);
        }
    }
}
