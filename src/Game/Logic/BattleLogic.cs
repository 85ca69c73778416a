/*
 * Keeps the running battle in the static Current property and drives it from start to settlement.
 * StartBattle installs a battle and, for a new battle with a player, places armies and applies
 * start effects. StartTurn and EndTurn alternate the stage between the two turns, with skill
 * effects at each boundary, and the selection helpers act on every army of Current. FinalizeBattle
 * settles the outcome on the map (deaths, flight, captures, resources, city ownership and kingdom
 * changes) and then closes the battle's task, while ReinforceFromCity lets an AI defender bring in
 * more generals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.AI;
using Game.Core;
using Game.Data;
using GameFramework;

namespace Game.Logic
{
    /// <summary>
    /// 战斗逻辑。
    /// </summary>
    static class BattleLogic
    {
        /// <summary>
        /// 战斗。
        /// </summary>
        public static Battle Current { get; private set; }

        /// <summary>
        /// 当前指令。
        /// </summary>
        public static BattleCommand CurrentCommand;

        #region 基础

        /// <summary>
        /// 获取当前阵营。
        /// </summary>
        public static BattleSide GetCurrentSide()
        {
            // In deployment, before either side has moved, the side that acts is the player's own
            // side.
            if (Current.Stage == BattleStage.Deployment)
                return Current.PlayerSide;
            // Outside deployment, any stage other than AttackTurn counts as the defence turn,
            // Starting too.
            return Current.Stage == BattleStage.AttackTurn ? BattleSide.Attack : BattleSide.Defence;
        }

        /// <summary>
        /// 结束指定阵营回合。
        /// </summary>
        public static void EndTurn()
        {
            // The corps comes from the side acting now, so turn-end skills apply to the side that
            // is ending its turn, before the stage flips below.
            var corps = Current.GetCorpsBySide(GetCurrentSide());
            SkillLogic.ApplyBattleTurnEnd(corps);

            // The stage only alternates between the two turns. Calling this during Starting
            // also moves the stage to AttackTurn.
            Current.Stage = Current.Stage == BattleStage.AttackTurn ? BattleStage.DefenceTurn : BattleStage.AttackTurn;
        }

        #endregion

        #region 武将列表

        /// <summary>
        /// 获取被选中的武将。
        /// </summary>
        public static BattleArmy GetSelectedBattleArmy()
        {
            // SelectBattleArmy leaves exactly one army selected, so this finds it; it returns null
            // if none is selected.
            return Current.AllArmies.Where(a => a.Selected).FirstOrDefault();
        }

        /// <summary>
        /// 选择战争武将。
        /// </summary>
        public static void SelectBattleArmy(BattleArmy selectedArmy)
        {
            // Marks are cleared on every army before the selection changes, so marks from the
            // previous selection do not carry over.
            ClearArmyMarks();
            foreach (var army in Current.AllArmies)
            {
                army.Selected = false;
            }
            // Set last, after every army was cleared, so only this army ends up selected.
            selectedArmy.Selected = true;
        }

        /// <summary>
        /// 清除选中武将的标记。
        /// </summary>
        public static void ClearArmyMarks()
        {
            foreach (var army in Current.AllArmies)
            {
                army.Marked = false;
            }
        }

        #endregion

        #region 开始战斗

        /// <summary>
        /// 开始攻击任务战斗。
        /// </summary>
        public static void StartMyAttackBattle(BattleCorpsData myCorpsData, City targetCity)
        {
            // The city's leader always joins the defending corps, even if it would not pass the
            // filter below.
            var leader = targetCity.GetLeader();

            // Defenders are generals with at least 200 troops, plus the leader, capped at the
            // corps maximum in city order; e.g. with a cap of 10 and 12 qualifying generals, the
            // first 10 are taken. If the leader is taken here, BattleCorpsData drops it from this
            // list because it already adds the leader first.
            var targetGenerals = targetCity.GetGenerals().Where(
                g => g.IsLeader || g.Army >= 200).Take(CoreMethod.Battle_CorpsMaxGenerals(true)).ToArray();
            var targetCorpsData = new BattleCorpsData(BattleSide.Defence, targetCity.Food, targetCity.Gold,
                leader.Id, targetGenerals.Select(g => g.Id).ToArray());

            var battleData = new BattleData(BattleSide.Attack, myCorpsData, targetCorpsData, targetCity.Id);
            var battle = new Battle(battleData, false);
            StartBattle(battle);

            // Recorded after the battle starts, so this city is listed among the cities attacked
            // in the current month.
            GameData.CurrentPlay.CurrentMonthAttackCityIDs.Add(targetCity.Id);
        }

        /// <summary>
        /// 开始防卫任务战斗。
        /// </summary>
        public static void StartMyDefenceBattle(Battle battle, General leader, General[] selectedGenerals)
        {
            // Whatever defender list the battle was created with is replaced by the player's
            // choice: the leader first, flagged as leader, and then each selected general.
            battle.DefendCorps.Data.Armies.Clear();
            battle.DefendCorps.Data.Armies.Add(new BattleArmyData(leader.Id, true));
            foreach (var general in selectedGenerals)
            {
                battle.DefendCorps.Data.Armies.Add(new BattleArmyData(general.Id, false));
            }

            // Regenerated only after the data list is complete, and before StartBattle places
            // armies.
            battle.DefendCorps.RegenerateArmy();
            StartBattle(battle);
        }

        /// <summary>
        /// 开始战斗。
        /// </summary>
        public static void StartBattle(Battle battle)
        {
            // Current is replaced unconditionally, and every other method here reads the battle
            // from it, so this must run before StartTurn, EndTurn or the selection helpers.
            Current = battle;

            // Setup runs only for a battle that has a player side and was not loaded; a loaded
            // battle, or one with no player side, becomes Current but skips placement, strategy
            // initialisation and start-of-battle skills.
            if (Current.PlayerSide != BattleSide.None && !Current.Loaded)
            {
                Current.PlaceArmies();
                BattleStrategyLogic.Initialize();

                SkillLogic.ApplyBattleStart(Current);
            }
        }

        #endregion

        #region 战斗结算

        /// <summary>
        /// 结算战役。
        /// </summary>
        public static void FinalizeBattle(Battle battle)
        {
            // 进攻国家都市。
            if (battle.TargetKingdom != null)
            {
                // 死亡武将。
                var deadArmies = from a in battle.AllArmies where a.Status == BattleArmyStatus.Dead select a;
                // Deaths on both sides are applied before the winner is checked, so they happen
                // whatever the outcome.
                foreach (var army in deadArmies)
                {
                    army.Data.General.Die();
                }

                // On an attacker win the steps run in this order: defenders are dismissed or moved
                // out, leftover resources go to a retreat city, then the city is captured, fled
                // attackers move, captives are taken and the target kingdom is ended or its ruler
                // changed.
                if (battle.WinSide == BattleSide.Attack)
                {
                    // 胜利方。
                    foreach (var general in battle.TargetCity.GetGenerals())
                    {
                        // Each general in the target city loses one point of relationship with the
                        // attacking kingdom.
                        general.AddRelationshipWithKingdom(battle.SourceKingdom, -1);
                    }

                    // 被开除武将。
                    var dismissArmies = from a in battle.DefendCorps.AllArmies where a.Status == BattleArmyStatus.Dismiss select a;
                    foreach (var army in dismissArmies)
                    {
                        army.General.Data.Dismiss();
                    }

                    // 逃跑武将。
                    var fledArmies = from a in battle.DefendCorps.AllArmies where a.Status == BattleArmyStatus.Flee select a;
                    // The defending leader's own flee city is preferred; if it has none, a retreat
                    // city is computed from the target city and may still be null.
                    var fleeCity = battle.DefendCorps.Leader.FleeCity;
                    if (fleeCity == null)
                    {
                        fleeCity = CoreMethod.Battle_GetBestRetreatCity(battle.TargetCity);
                    }

                    // The defenders' leftover gold and food are bundled once and used by whichever
                    // branch below applies.
                    var resource = new CityResource { Gold = battle.DefendCorps.Gold, Food = battle.DefendCorps.Food };
                    if (fleeCity != null)
                    {
                        fleeCity.AddResource(resource);

                        // Above General difficulty, when the player defended and lost, half of
                        // this leftover passes from the flee city to the target city, which the
                        // attacker captures further down.
                        if (GameDifficulty.HigherThanGeneral && battle.PlayerSide == BattleSide.Defence)
                        {
                            // 将一半剩余资源转给对方都市。
                            fleeCity.MoveResource(battle.TargetCity, resource * 0.5f);
                        }
                        // Above Marshal difficulty, when the player attacked, the target city's
                        // treasure moves to the flee city before the capture.
                        if (GameDifficulty.HigherThanMarshal && battle.PlayerSide == BattleSide.Attack)
                        {
                            // 将金钱转移至新都市。
                            battle.TargetCity.MoveResource(fleeCity, new CityResource() { Treasure = battle.TargetCity.Treasure });
                        }
                    }
                    else if (GameDifficulty.HigherThanMarshal && battle.PlayerSide == BattleSide.Attack)
                    {
                        // With no retreat city, the same difficulty and player-attacker case
                        // resets the target city instead.
                        battle.TargetCity.Reset();
                    }
                    else
                    {
                        // In any other case with no retreat city, the leftover stays in the target
                        // city.
                        battle.TargetCity.AddResource(resource);
                    }

                    foreach (var army in fledArmies)
                    {
                        // An army that chose no flee city is sent to the shared one; if FleeCity
                        // is still null afterwards, its general is dismissed rather than moved.
                        if (army.FleeCity == null)
                        {
                            army.Flee(fleeCity);
                        }
                        if (army.FleeCity == null)
                        {
                            army.General.Data.Dismiss();
                        }
                        else
                        {
                            battle.TargetCity.MoveGeneral(army.FleeCity, army.General.Data);
                        }
                    }

                    // 胜利方新占领都市。

                    var defendGenerals = battle.DefendCorps.Generals.Select(g => g.Data);
                    // Generals in the target city who did not fight in the defending corps are
                    // evacuated too: moved to the flee city, or dismissed if there is none.
                    var movingGenerals = battle.TargetCity.GetGenerals().Where(g => !defendGenerals.Contains(g)).ToArray();
                    if (fleeCity == null)
                    {
                        // 无法撤退的武将均被解散。
                        foreach (var general in movingGenerals)
                        {
                            general.Dismiss();
                        }
                    }
                    else
                    {
                        battle.TargetCity.MoveGenerals(fleeCity, movingGenerals);
                    }

                    // Capture happens only after the defenders' generals and resources have left
                    // the city.
                    battle.SourceCity.CaptureCity(battle.TargetCity, battle.AttackCorps);

                    // A fled attacker moves from the source city only when its flee city is
                    // neutral or belongs to the attacker's kingdom; others are not moved here.
                    var fledAttackers = from a in battle.AttackCorps.AllArmies where a.Status == BattleArmyStatus.Flee select a;
                    foreach (var army in fledAttackers)
                    {
                        if (army.FleeCity != null)
                        {
                            // 攻击方逃跑武将撤退至本国或中立城市。
                            if (army.FleeCity.KingdomId == KingdomId.Neutral || army.FleeCity.KingdomId == battle.SourceCity.KingdomId)
                            {
                                battle.SourceCity.MoveGeneral(army.FleeCity, army.General.Data);
                            }
                        }
                    }

                    // Defenders marked Captured are taken by the target city, which now belongs to
                    // the attacker.
                    var capturedGenerals = from a in battle.DefendCorps.AllArmies where a.Status == BattleArmyStatus.Captured select a.General;
                    foreach (var general in capturedGenerals)
                    {
                        battle.TargetCity.CaptureGeneral(general.Data);
                    }

                    // Checked after the capture, so the lost city no longer counts among the
                    // target kingdom's cities.
                    if (battle.TargetKingdom.GetCities().Length == 0)
                    {
                        // 灭国
                        battle.TargetKingdom.ExtinctBy(battle.SourceKingdom);
                    }
                    else
                    {
                        // 只更换君主。
                        battle.TargetKingdom.AlterKingBy(battle.SourceKingdom);
                    }
                }
                else if (battle.WinSide == BattleSide.Defence)
                {
                    // On a defender win, each attacking general loses one point of relationship
                    // with the defending kingdom, and the defenders' leftover gold and food return
                    // to the target city.
                    foreach (var general in battle.AttackCorps.Generals)
                    {
                        general.Data.AddRelationshipWithKingdom(battle.TargetKingdom, -1);
                    }

                    battle.TargetCity.AddResource(new CityResource { Gold = battle.DefendCorps.Gold, Food = battle.DefendCorps.Food });

                    // 逃跑武将。
                    var fledArmies = from a in battle.DefendCorps.AllArmies where a.Status == BattleArmyStatus.Flee select a;
                    foreach (var army in fledArmies)
                    {
                        // Defenders who fled leave the city only if they picked a flee city.
                        if (army.FleeCity != null)
                        {
                            battle.TargetCity.MoveGeneral(army.FleeCity, army.General.Data);
                        }
                    }

                    // 攻击方逃跑武将撤退至本国或中立城市。
                    var fledAttackers = from a in battle.AttackCorps.AllArmies where a.Status == BattleArmyStatus.Flee select a;
                    foreach (var army in fledAttackers)
                    {
                        // A fled attacker is skipped when it fled back to its corps' origin city
                        // or to a city that is neither neutral nor of that origin city's kingdom.
                        if (army.FleeCity != null && army.FleeCity != army.Corps.FromCity)
                        {
                            if (army.FleeCity.KingdomId == KingdomId.Neutral || army.FleeCity.KingdomId == army.Corps.FromCity.KingdomId)
                            {
                                battle.SourceCity.MoveGeneral(army.FleeCity, army.General.Data);
                            }
                        }
                    }

                    // The attacking leader's flee city, or else the source city, receives the
                    // attackers' leftover gold and food.
                    var fleeCity = battle.AttackCorps.Leader.FleeCity;
                    if (fleeCity == null)
                    {
                        fleeCity = battle.SourceCity;
                    }

                    var cityResource = new CityResource { Gold = battle.AttackCorps.Gold, Food = battle.AttackCorps.Food };
                    fleeCity.AddResource(cityResource);
                    // Above General difficulty, when the player attacked and lost, half of that
                    // leftover goes on to the target city.
                    if (fleeCity != null && GameDifficulty.HigherThanGeneral && battle.PlayerSide == BattleSide.Attack)
                    {
                        // 将一半剩余资源转给对方都市。
                        fleeCity.MoveResource(battle.TargetCity, cityResource * 0.5f);
                    }

                    // 攻击方武将被俘虏。
                    var capturedGenerals = from a in battle.AttackCorps.AllArmies where a.Status == BattleArmyStatus.Captured select a.General;
                    // Attackers marked Captured go to the target city, while defenders marked
                    // Captured go to CaptureGeneral on the attackers' retreat city.
                    foreach (var general in capturedGenerals)
                    {
                        battle.TargetCity.CaptureGeneral(general.Data);
                    }

                    // 防守方武将被俘虏。
                    var capturedDefenders = from a in battle.DefendCorps.AllArmies where a.Status == BattleArmyStatus.Captured select a.General;
                    foreach (var general in capturedDefenders)
                    {
                        fleeCity.CaptureGeneral(general.Data);
                    }

                    battle.SourceKingdom.AlterKingBy(battle.TargetKingdom);
                    // The source city's leader is reassigned last, after its generals have been
                    // moved or captured.
                    battle.SourceCity.AutoAssignLeader();
                }

                // 毁坏新城市。
                CoreMethod.Battle_CityRuin(battle);
            }
            else
            {
                // 进攻野城。
                if (battle.WinSide == BattleSide.Attack)
                {
                    // Against a city with no kingdom, only an attacker win changes anything here:
                    // the city is captured by the source city.
                    battle.SourceCity.CaptureCity(battle.TargetCity, battle.AttackCorps);
                }
            }

            // Runs after every battle: if no generals remain in the source city once moves and
            // captures are done, the city tries to empty.
            if (battle.SourceCity.GetGenerals().Length == 0)
            {
                // 都市无武将，则尝试清空都市。
                battle.SourceCity.TryEmpty();
            }

            // Above General difficulty, AI strategy reruns for both kingdoms and for each distinct
            // other kingdom owning a city connected to the target; cities with no kingdom are
            // skipped.
            if (GameDifficulty.HigherThanGeneral)
            {
                AIMethod.Kingdom_AI_Strategy(battle.SourceKingdom);
                AIMethod.Kingdom_AI_Strategy(battle.TargetKingdom);
                foreach (var kingdom in battle.TargetCity.GetConnectedCities().Select(c => c.GetKingdom()).Distinct().Where(
                    k => k != null && k != battle.SourceKingdom && k != battle.TargetKingdom))
                {
                    AIMethod.Kingdom_AI_Strategy(kingdom);
                }
            }

            // The task is closed whatever the outcome; CloseTask ignores a null task and runs
            // failure handling unless the task was marked Success.
            GameTaskLogic.CloseTask(GameData.CurrentPlay, battle.BattleTask);

            // Win counts rise only for the player's generals, and only when the player's side won.
            if (battle.WinSide == battle.PlayerSide)
            {
                foreach (var general in battle.PlayerCorps.Generals)
                {
                    general.Data.Career.BattleWin++;
                }
            }

            SpecialHandleAfterBattle(battle);
        }

        #endregion

        #region 回合开始

        /// <summary>
        /// 开始回合。
        /// </summary>
        public static void StartTurn(BattleSide side)
        {
            // Called for the side about to act: its action points are reset, a day's food is
            // consumed, the shared turn counter rises by one whichever side it is, and then
            // turn-start skills run.
            var battle = Current;

            var corps = battle.GetCorpsBySide(side);
            corps.ResetActionPoint();

            corps.CostDailyFood();
            battle.Turn++;

            SkillLogic.ApplyBattleTurnStart(corps);

            SpecialHandleByTurn(battle);
        }

        #endregion

        #region 增援部队

        /// <summary>
        /// 从都市派出增援部队。
        /// </summary>
        public static BattleArmy[] ReinforceFromCity()
        {
            var battle = Current;
            // Only an AI defender is reinforced; in any other case, and whenever nothing can join,
            // an empty array is returned rather than null.
            if (battle.AISide != BattleSide.Defence)
                return new BattleArmy[] { };

            var corps = battle.AICorps;
            var maxGenerals = CoreMethod.Battle_CorpsMaxGenerals(true);
            var existArmyCount = corps.ActiveArmies.Length;
            // Free slots are the corps maximum minus the armies still active; e.g. a cap of 10
            // with 7 active armies allows 3 newcomers.
            var newGeneralCount = maxGenerals - existArmyCount;
            if (newGeneralCount == 0)
            {
                return new BattleArmy[] { };
            }

            // Candidates are city generals not already in the corps with at least 200 troops,
            // taken in descending military score.
            var generals = (from g in corps.FromCity.GetGenerals().Except(from g in corps.Generals select g.Data)
                            where g.Army >= 200
                            orderby g.MilitaryScore descending
                            select g).Take(newGeneralCount).ToArray();
            if (generals.Length == 0)
                return new BattleArmy[] { };

            // Free cells are those within range 1 of the castle that hold no army; each newcomer
            // takes a random one, and that cell is removed so no two newcomers share it.
            var availablePoints = (from p in BattleFieldLogic.GetRangePoints(battle.BattleField.CastleLocation, 1)
                                   where BattleFieldLogic.GetArmyByPoint(p) == null
                                   select p).ToList();
            var newArmies = new List<BattleArmy>();
            foreach (var general in generals)
            {
                // When the free cells run out, the remaining candidates stay in the city, so fewer
                // armies than generals may be returned.
                if (availablePoints.Count == 0)
                {
                    break;
                }
                var point = availablePoints.RandomItem();
                var army = corps.Join(general);
                army.Location = point;
                newArmies.Add(army);
                availablePoints.Remove(point);
            }

            return newArmies.ToArray();
        }

        #endregion

        #region 特殊战斗处理

        /// <summary>
        /// 回合时进行的特殊处理。
        /// </summary>
        private static void SpecialHandleByTurn(Battle battle)
        {
        }

        /// <summary>
        /// 战斗结束后进行的特殊处理。
        /// </summary>
        private static void SpecialHandleAfterBattle(Battle battle)
        {
        }
        #endregion
    }
}
