/*
 * Wraps a persisted BattleData record together with the attacking corps and an optional defending
 * corps fighting over a target city. Stage, turn, castle fight, task id and player side are read
 * and written straight through to that record. Building a new battle (loaded false) takes each
 * corps' gold and food out of its city and then looks up the battle task; building from saved data
 * skips both steps. Because DefendCorps may be null, members that touch it either test for null or
 * can return null. PlaceArmies sets the opening location of every active army.
 */
using System.Linq;
using Game.Data;

namespace Game.Logic
{
    public class Battle
    {
        public Battle(BattleData data, bool loaded)
        {
            Loaded = loaded;
            Data = data;
            AttackCorps = new BattleCorps(this, data.Attacker);
            // TargetKingdom is only assigned when a defender exists, so it stays null for an
            // undefended city.
            SourceKingdom = AttackCorps.Kingdom;
            if (!Loaded)
            {
                // SourceCity reads AttackCorps.FromCity, so AttackCorps has to be built before
                // this deduction runs.
                CityLogic.RemoveResource(SourceCity, new CityResource { Gold = AttackCorps.Gold, Food = AttackCorps.Food });
            }
            if (data.Defender != null) {
                DefendCorps = new BattleCorps(this, data.Defender);
                TargetKingdom = DefendCorps.Kingdom;
                if (!Loaded)
                {
                    CityLogic.RemoveResource(TargetCity, new CityResource { Gold = DefendCorps.Gold, Food = DefendCorps.Food });
                }
            }
            if (!Loaded)
            {
                // Runs after both corps exist, because it is handed the fully built battle.
                GameTaskLogic.FindBattleTask(this);
            }
            WinSide = BattleSide.None;
        }

        public bool Loaded { get; private set; }

        public BattleData Data { get; private set; }

        public BattleCorps[] AllCorps {
            get {
                // The second entry is null when the city has no defender, so callers iterating
                // this array must allow for it.
                return new BattleCorps[] { AttackCorps, DefendCorps };
            }
        }

        public BattleField BattleField {
            get {
                return GameData.GetBattleFieldById(TargetCity.BattleFieldId);
            }
        }

        public BattleStage Stage {
            get { return Data.Stage; }
            set { Data.Stage = value; }
        }

        public short Turn {
            get { return Data.Turn; }
            set { Data.Turn = value; }
        }

        public short CastleFight {
            get { return Data.CastleFight; }
            set { Data.CastleFight = value; }
        }

        public GameTask BattleTask {
            get {
                return GameData.CurrentPlay.Tasks.FirstOrDefault(t => t.Id == Data.TaskId);
            }
        }

        public Kingdom SourceKingdom { get; private set; }

        public Kingdom TargetKingdom { get; private set; }

        public City SourceCity {
            get { return AttackCorps.FromCity; }
        }

        public City TargetCity {
            get {
                return Data.TargetCity;
            }
        }

        public BattleSide WinSide { get; set; }

        /// <summary>
        /// Two turns make one day: turns 1 and 2 give day 1, turn 3 gives day 2, and turn 0 gives
        /// day 0.
        /// </summary>
        public int Date { get { return (Turn + 1) / 2; } }

        public BattleSide PlayerSide { get { return Data.PlayerSide; } }

        public BattleSide AISide { get { return PlayerSide == BattleSide.Attack ? BattleSide.Defence : BattleSide.Attack; } }

        /// <summary>
        /// Returns null when the player defends a battle that has no defending corps; AICorps has
        /// the same case when the player attacks.
        /// </summary>
        public BattleCorps PlayerCorps { get { return PlayerSide == BattleSide.Attack ? AttackCorps : DefendCorps; } }

        public BattleCorps AICorps { get { return PlayerSide == BattleSide.Attack ? DefendCorps : AttackCorps; } }

        public BattleCorps AttackCorps { get; private set; }

        public BattleCorps DefendCorps { get; private set; }

        public BattleArmy[] AllArmies {
            get {
                // Union also drops any army that compares equal to one already listed.
                return DefendCorps == null ? AttackCorps.AllArmies : AttackCorps.AllArmies.Union(DefendCorps.AllArmies).ToArray();
            }
        }

        /// <summary>
        /// Searches the attacker first and then the defender. Returns null when there is no bound
        /// task, when the task's related general id is 0, or when neither corps has that general.
        /// </summary>
        public BattleArmy TaskArmy {
            get {
                var task = BattleTask;
                if (task == null || task.RelatedGeneralId == 0)
                {
                    return null;
                }
                BattleArmy result = AttackCorps.GetArmyByGeneralId(task.RelatedGeneralId);
                if (result == null && DefendCorps != null)
                {
                    result = DefendCorps.GetArmyByGeneralId(task.RelatedGeneralId);
                }
                return result;
            }
        }

        public BattleArmy[] AllActiveArmies {
            get {
                return AllArmies.Where(a => a.Status == BattleArmyStatus.Active).ToArray();
            }
        }

        public BattleCorps GetCorpsBySide(BattleSide side)
        {
            return side == BattleSide.Attack ? AttackCorps : DefendCorps;
        }

        public void BindTask(GameTask task)
        {
            Data.TaskId = task.Id;
        }

        public void PlaceArmies()
        {
            var locations = BattleFieldLogic.GetAttackLocations(TargetCity, SourceCity).ToList();
            // The attacker leader takes the attack location with the greatest distance from the
            // castle. It is removed from the pool so that no other attacker can draw it.
            var attackerLeaderLocatioin = locations.OrderByDescending(a => Point.Distance(a, BattleField.CastleLocation)).First();
            locations.Remove(attackerLeaderLocatioin);
            foreach (var army in AttackCorps.ActiveArmies)
            {
                // Every other attacker draws a random remaining location, and the location is
                // removed after use so that no two attackers share one.
                var point = army.IsLeader ? attackerLeaderLocatioin : locations[GameMath.Rand(0, locations.Count - 1)];
                army.Location = point;
                locations.Remove(point);
            }
            if (DefendCorps != null)
            {
                int counter = 0;
                var defendSidePoints = BattleFieldLogic.GetDefendPoints(TargetCity).ToList();
                // Defenders are handled in ascending MilitaryScore order, so the four
                // lowest-scoring non-leaders are the ones placed next to the castle.
                foreach (var army in DefendCorps.ActiveArmies.OrderBy(a => a.General.Data.MilitaryScore))
                {
                    if (army.IsLeader)
                    {
                        // The leader stands on the castle itself. The castle tile is not taken out
                        // of defendSidePoints.
                        army.Location = BattleField.CastleLocation;
                    }
                    else
                    {
                        var point = defendSidePoints.RandomItem();
                        // A random point is drawn first. For the first four non-leaders it is
                        // replaced by the free point at range 1 from the castle that lies closest
                        // to the attacker leader. Example: with six non-leaders, four ring the
                        // castle and two get random points.
                        if (counter < 4)
                        {
                            point = defendSidePoints.Where(p => Point.Range(p, BattleField.CastleLocation) == 1).OrderBy(p => Point.Distance(p, attackerLeaderLocatioin)).First();
                            counter++;
                        }
                        army.Location = point;
                        // Removing the used point keeps later picks distinct, and it also lets the
                        // next adjacent pick fall to the next-closest ring tile.
                        defendSidePoints.Remove(point);
                    }
                }
            }
        }
    }
}
