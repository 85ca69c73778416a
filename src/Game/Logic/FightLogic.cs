/*
 * Runs a fight through static state: Current holds the fight, and a queue of units decides who
 * acts next. StartTurn advances the turn, applies turn skills, refreshes both sides' strategies
 * and refills the queue. ActionNextUnit then takes one unit at a time until the queue empties and
 * a new turn starts. TestEndFight reads both leaders' statuses, names the outcome and marks the
 * fight ended, which halts ActionNextUnit. FinalizeFight then settles flee damage, capture, death,
 * relationships, experience, career counts and remaining troops, and EndDuel copies a duel's
 * result back onto both leaders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;

namespace Game.Logic
{
    static class FightLogic
    {
        /// <summary>
        /// The turn, action, end-test and finalize methods read this without a null check, so it
        /// must be set first.
        /// </summary>
        internal static Fight Current = null;
        /// <summary>
        /// The unit acting now; ActionNextUnit waits while this unit's InAction flag is set.
        /// </summary>
        private static FightUnit _currentActionUnit = null;
        /// <summary>
        /// Holds one entry per remaining action in this turn, so a unit appears as many times as
        /// its ActionCount.
        /// </summary>
        private static Queue<FightUnit> _unitActionQueue = new Queue<FightUnit>();

        //对方阵营
        public static FightSide GetOpponentSide(FightSide side)
        {
            // Any side other than Attacker maps to Attacker.
            return side == FightSide.Attacker ? FightSide.Defender : FightSide.Attacker;
        }

        public static void FinalizeFight()
        {
            FightArmy playerArmy = Current.PlayerArmy;
            FightUnit playerUnit = playerArmy.Leader;
            GeneralWrapper playerWrap = playerArmy.General;
            FightArmy aiArmy = Current.AIArmy;
            FightUnit aiUnit = aiArmy.Leader;
            GeneralWrapper aiWrap = aiArmy.General;


            // Captured counts as down for experience and army loss; fleeing does not, unless the
            // flee damage below kills the leader.
            bool playerDead = playerUnit.Status == FightUnitStatus.Capture || playerUnit.Status == FightUnitStatus.Dead;
            bool aiDead = aiUnit.Status == FightUnitStatus.Capture || aiUnit.Status == FightUnitStatus.Dead;
            // The player wins whenever the AI leader fled, was captured or died, even if the
            // player leader is also down.
            bool playerWin = aiUnit.Status == FightUnitStatus.Flee || aiUnit.Status == FightUnitStatus.Capture || aiUnit.Status == FightUnitStatus.Dead;
            // Surviving troop counts are read before any status change below, while the wrappers'
            // Army still holds the starting count until it is overwritten near the end.
            int playerAmount = FightArmyLogic.GetArmyAmount(playerArmy, true);
            int aiAmount = FightArmyLogic.GetArmyAmount(aiArmy, true);

            if (playerUnit.Status == FightUnitStatus.Flee) {
                // A fleeing leader takes flee damage, and one whose stamina drops to 0 is handled
                // as dead from here on.
                CoreMethod.Fight_FleeDamage(playerWrap);
                if (playerWrap.CurrentStamina == 0) {
                    playerUnit.Status = FightUnitStatus.Dead;
                    playerDead = true;
                }
            }

            if (aiUnit.Status == FightUnitStatus.Flee) {
                CoreMethod.Fight_FleeDamage(aiWrap);
                if (aiWrap.CurrentStamina == 0) {
                    aiUnit.Status = FightUnitStatus.Dead;
                    aiDead = true;
                } else {
                    // An AI leader who escapes alive lowers its relationship with the player's
                    // kingdom by 1; one killed by flee damage falls into the dead branch below and
                    // loses 10 instead.
                    aiWrap.Data.AddRelationshipWithKingdom(playerArmy.BattleArmy.Corps.Kingdom, -1);
                }
            }

            if (playerUnit.Status == FightUnitStatus.Capture) {
                playerArmy.BattleArmy.Capture();
            }

            if (aiUnit.Status == FightUnitStatus.Capture) {
                aiArmy.BattleArmy.Capture();
                
                //俘虏武将关系减少
                aiWrap.Data.AddRelationshipWithKingdom(playerArmy.BattleArmy.Corps.Kingdom, -4);
            }

            if (playerUnit.Status == FightUnitStatus.Dead) {
                // A dead leader may still escape through Fight_FleeFromDead; if so, the battle
                // army flees instead of dying.
                if (CoreMethod.Fight_FleeFromDead(playerWrap)) {
                    playerArmy.BattleArmy.Flee();
                } else {
                    playerArmy.BattleArmy.Die();
                }
            }

            if (aiUnit.Status == FightUnitStatus.Dead) {
                if (CoreMethod.Fight_FleeFromDead(aiWrap)) {
                    aiArmy.BattleArmy.Flee();
                } else {
                    aiArmy.BattleArmy.Die();
                }
                
                //死亡关系减少
                aiWrap.Data.AddRelationshipWithKingdom(playerArmy.BattleArmy.Corps.Kingdom, -10);
            }

            //双方武将获得经验
            if (aiDead) {
                // Experience and career counts use the wrappers' starting Army, so they must run
                // before Army is overwritten; e.g. an AI army that started at 500 and ends at 320
                // gives the player 180, or 100+500 if the AI leader is down.
                CoreMethod.General_GetExperience(playerWrap.Data, 100 + aiWrap.Army);
            } else if (playerArmy.BattleArmy.Status != BattleArmyStatus.Dead){
                CoreMethod.General_GetExperience(playerWrap.Data, aiWrap.Army - aiAmount);
            }

            if (playerDead) {
                CoreMethod.General_GetExperience(aiWrap.Data, 100 + playerWrap.Army);
            } else if (aiArmy.BattleArmy.Status != BattleArmyStatus.Dead) {
                CoreMethod.General_GetExperience(aiWrap.Data, playerWrap.Army - playerAmount);
            }
            
            //增加武将生涯数据
            if (!playerDead) {
                // Only a player leader who is neither captured nor dead gets career counts; the AI
                // side's career is not updated here.
                playerWrap.Data.Career.ArmyKillByFight += aiWrap.Army - aiAmount;
                if (playerWin) playerWrap.Data.Career.FightWin ++;
                if (aiUnit.Status == FightUnitStatus.Capture) playerWrap.Data.Career.GeneralCapture ++;
                // GeneralKill counts only when the AI battle army ends dead after the capture,
                // death and flee handling above.
                if (aiArmy.BattleArmy.Status == BattleArmyStatus.Dead) playerWrap.Data.Career.GeneralKill ++;
            }

            // A captured or dead leader keeps no troops; otherwise Army becomes the surviving
            // count, and buffs are reloaded from there.
            playerWrap.Army = (playerDead) ? 0 : playerAmount;
            aiWrap.Army = (aiDead) ? 0 : aiAmount;
            
            playerWrap.LoadBuffs();
            aiWrap.LoadBuffs();

            // Special-general rules and end-of-fight skills run last, after troops and buffs are
            // final.
            SpecialHandleAfterFight(playerWin);
            SkillLogic.ApplyFighEnd(Current);
        }

        public static bool TestEndFight(out string message)
        {
            // Later checks overwrite earlier ones, so the message priority is Leave, then AI
            // capture, AI death, AI flee, player capture, player flee and player death; e.g. a
            // fled player leader and a captured AI leader report the AI capture.
            FightUnitStatus playerStatus = Current.PlayerArmy.Leader.Status;
            FightUnitStatus aiStatus = Current.AIArmy.Leader.Status;

            message = null;
            if (playerStatus == FightUnitStatus.Dead) {
                message = "我方阵亡";
            }

            if (playerStatus == FightUnitStatus.Flee) {
                message = "我方撤退";
            }
            
            if (playerStatus == FightUnitStatus.Capture) {
                message = "我方被俘";
            }

            if (aiStatus == FightUnitStatus.Flee) {
                message = "敌方撤退";
            }

            if (aiStatus == FightUnitStatus.Dead) {
                message = "敌方阵亡";
            }
            
            if (aiStatus == FightUnitStatus.Capture) {
                message = "敌方被俘";
            }
            
            if (aiStatus == FightUnitStatus.Leave || playerStatus == FightUnitStatus.Leave) {
                message = "战斗终止";
            }

            bool fightEnd = message != null;
            // Any message ends the fight; ActionNextUnit does nothing once Status is no longer
            // Fight.
            if (fightEnd) Current.Status = FightStatus.End;

            return fightEnd;
        }
        
        public static void StartTurn()
        {
            #region 回合
            //增加回合记录
            Current.Turn++;
            
            //清除缓存
            _currentActionUnit = null;
            
            // Turn skills and the strategy refresh run before the queue is built, so the queue is
            // filled from the units still active after them.
            SkillLogic.ApplyFightTurn(Current);
            
            //刷新玩家与AI部队的指令
            FightArmyLogic.RefreshStrategy(Current.Attacker);
            FightArmyLogic.RefreshStrategy(Current.Defender);
            #endregion

            #region 行动队列
            _unitActionQueue.Clear();
            // Units are queued by descending Priority, each ActionCount times in a row, so a unit
            // with ActionCount 2 takes two consecutive slots; its CurrentAction counter restarts
            // at 0.
            foreach(FightUnit unit in Current.GetAllActiveUnits().OrderByDescending(u => u.Priority)) {
                //初始化单兵的行动次数
                unit.CurrentAction = 0;
                for(int i = 0; i < unit.ActionCount; i++) {
                    _unitActionQueue.Enqueue(unit);
                }
            }
            
            //标记第一个行动的士兵
            MarkNextUnit();
            #endregion

            //执行第一个士兵的行动
            ActionNextUnit();
        }

        public static void ActionNextUnit()
        {
            // Returning here once the fight leaves the Fight status ends the chain of calls.
            if (Current.Status != FightStatus.Fight) return;

            //判断当前士兵是否在行动中,如果在行动中,则退出
            if (_currentActionUnit != null && _currentActionUnit.InAction) return;

            //如果队列为空,则转入下一轮
            if (_unitActionQueue == null || _unitActionQueue.Count == 0) {
                // An empty queue starts a new turn, and StartTurn calls back into this method to
                // run that turn's first unit.
                StartTurn();
            } else {
                //从队列取出一个士兵,开始行动
                _currentActionUnit = _unitActionQueue.Dequeue();
                // The unit loses the preview mark as it starts acting, and PerformCommand runs its
                // command for this action.
                _currentActionUnit.Prepare = false;

                //执行行为
                FightUnitLogic.PerformCommand(_currentActionUnit);
                
                //继续下一个行动单位
                if (_currentActionUnit.Status != FightUnitStatus.Dead && _currentActionUnit.Status != FightUnitStatus.Flee ) {
                    // A unit still in the fight is marked InAction, so later calls return at once
                    // until that flag is false again; a unit that died or fled is passed over
                    // right away through recursion.
                    _currentActionUnit.CurrentAction++;
                    _currentActionUnit.InAction = true;
                    MarkNextUnit();
                } else {
                    ActionNextUnit();
                }
            }
        }
        
        //标记下一个行动的士兵
        private static void MarkNextUnit()
        {
            //更新预行动士兵
            FightUnit nextUnit = _unitActionQueue == null || _unitActionQueue.Count == 0 ? 
               Current.GetAllActiveUnits().OrderByDescending(u => u.Priority).First() : _unitActionQueue.Peek();
            // With an empty queue, the preview goes to the highest-priority active unit, which
            // heads the next turn's queue if priorities and active units stay the same.
            nextUnit.Prepare = true;
        }
        
        #region 特殊技能处理
        private static void SpecialHandleAfterFight(bool playerWin)
        {
            FightArmy playerArmy = Current.PlayerArmy;
            GeneralWrapper playerWrap = playerArmy.General;
            FightArmy aiArmy = Current.AIArmy;
            GeneralWrapper aiWrap = aiArmy.General;

            // Each side's special-general rules receive itself, its opponent and whether it won,
            // so the AI call gets the inverse of playerWin.
            SpecialGeneralLogic.ApplyAfterFight(playerWrap.Data, aiWrap.Data, playerWin);
            SpecialGeneralLogic.ApplyAfterFight(aiWrap.Data, playerWrap.Data, !playerWin);
        }
        #endregion
        
        #region 决斗处理
        /// <summary>
        /// 结束决斗
        /// </summary>
        public static void EndDuel(Duel duel)
        {
            duel.End();
            // The duel's left side is the player army and the right side the AI army; their
            // statuses become the leaders' statuses, which TestEndFight then reads.
            FightArmy leftArmy = Current.PlayerArmy;
            FightArmy rightArmy = Current.AIArmy;
            leftArmy.Leader.Status = duel.LeftGeneral.Status;
            rightArmy.Leader.Status = duel.RightGeneral.Status;

            // Challenge is removed from both armies once the duel ends.
            FightArmyLogic.RemoveStrategy(leftArmy, FightStrategy.Challenge);
            FightArmyLogic.RemoveStrategy(rightArmy, FightStrategy.Challenge);

            //判断是否需要移动
            int distance = Point.Distance(leftArmy.Leader.Location, rightArmy.Leader.Location);
            // A duelist who fled while more than 1 apart from the other leader is set Idle.
            if (duel.LeftGeneral.Status == FightUnitStatus.Flee && distance > 1) {
                leftArmy.Leader.Action = FightUnitAction.Idle;
            }
            if (duel.RightGeneral.Status == FightUnitStatus.Flee && distance > 1) {
                rightArmy.Leader.Action = FightUnitAction.Idle;
            }
            
            // Each leader's Amount becomes its general's stamina left after the duel.
            leftArmy.Leader.Amount = duel.LeftGeneral.General.CurrentStamina;
            rightArmy.Leader.Amount = duel.RightGeneral.General.CurrentStamina;
        }
        #endregion
    }
}
