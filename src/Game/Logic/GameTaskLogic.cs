/*
 * Manages the play's task list: a task is closed when it expires, when its battle ends or when its
 * equipment is dealt with. Closing a task frees its equipment and, unless the task was marked
 * Success, rolls back its related general. CompleteTask marks a task successful and pays the
 * reward only if the operating general qualifies. FindBattleTask binds at most one matching task
 * to a battle the player attacks and adds that task's general, hidden, to one of the corps.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core;
using Game.Data;
using GameFramework;

namespace Game.Logic
{
    public static class GameTaskLogic
    {
        /// <summary>
        /// 更新任务信息。
        /// </summary>
        public static void UpdateTasks(GamePlay play, List<GameEvent> events)
        {
            // Expired tasks are copied to an array first because CloseTask removes each one from
            // play.Tasks during the loop.
            var expiredTasks = (from t in play.Tasks where t.EndTime < play.CurrentYearMonth select t).ToArray();
            foreach (var task in expiredTasks)
            {
                CloseTask(play, task);
            }
        }

        /// <summary>
        /// 由武将进行赏金首任务。
        /// </summary>
        public static bool CompleteTask(this GameTask task, General operater, object reward)
        {
            var ok = true;
            // The status is set to Success before the reward check, so it stays Success even when
            // ok comes back false.
            task.Status = TaskStatus.Success;

            // 处理酬劳。
            switch (task.Reward)
            {
                case TaskReward.GainGeneral:
                    // A general reward goes to the operator's city and needs the operator to be a
                    // king.
                    ok = operater.IsKing;
                    if (ok)
                    {
                        operater.GetCity().GainGeneral(reward as General);
                    }
                    break;
                case TaskReward.GainSkill4:
                    // Skill rewards need a custom king; the Skill4 reward is refused if any
                    // current skill IsNormal, and the Skill8 reward if any IsAdvanced.
                    ok = operater.IsKing && operater.IsCustom && !operater.Skills.Any(s => s.IsNormal);
                    if (ok)
                    {
                        operater.AddSkill((reward as Skill).Id);
                    }
                    break;
                case TaskReward.GainSkill8:
                    ok = operater.IsKing && operater.IsCustom && !operater.Skills.Any(s => s.IsAdvanced);
                    if (ok)
                    {
                        operater.AddSkill((reward as Skill).Id);
                    }
                    break;
                case TaskReward.GainEquipment:
                    // Equipment needs only an employed operator; a reward type with no case here
                    // leaves ok true.
                    ok = operater.Status == GeneralStatus.Employed;
                    if (ok)
                    {
                        var equipment = reward as Equipment;
                        equipment.ToGeneral(operater);
                    }
                    break;
            }

            return ok;
        }

        /// <summary>
        /// 关闭任务。
        /// </summary>
        public static void CloseTask(GamePlay play, GameTask task)
        {
            // A null task is ignored, so FinalizeBattle can pass a battle with no bound task.
            if (task == null) return;

            // Any related equipment is released from its city before the failure handling runs.
            if (task.RelatedEquipmentId > 0)
            {
                GameData.GetEquipmentById(task.RelatedEquipmentId).CityId = CityId.None;
            }

            // Failure handling runs for every status other than Success, expiry included.
            if (task.Status != TaskStatus.Success)
            {
                // 任务失败处理。
                switch (task.Type)
                {
                    case TaskType.SearchGeneral:
                        var searchedGeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                        // A searched general who starts on the battlefield is pushed back to
                        // not-started, with a start year one later than the current year; e.g.
                        // year 200 becomes 201.
                        if (searchedGeneral.StartMothod == GeneralStartMethod.BattleField)
                        {
                            searchedGeneral.Status = GeneralStatus.NotStart;
                            searchedGeneral.StartYear = (short)(play.Year + 1);
                        }
                        break;
                    case TaskType.RescueGeneral:
                        var taggedGeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                        // A rescue target is reset and set back to not-started whatever its start
                        // method.
                        taggedGeneral.Reset(0);
                        taggedGeneral.Status = GeneralStatus.NotStart;
                        break;
                }
            }

            // 从列表移除任务。
            play.Tasks.Remove(task);
        }

        /// <summary>
        /// 关闭设备相关任务。
        /// </summary>
        public static void CloseTaskByEquipment(GamePlay play, Equipment equipment)
        {
            equipment.CityId = CityId.None;
            // Only PurchaseEquipment tasks for this equipment are dropped, and no failure handling
            // runs for them.
            play.Tasks.RemoveAll(
                t => t.Type == TaskType.PurchaseEquipment && t.RelatedEquipmentId == equipment.Id);
        }

        /// <summary>
        /// 开始时发现任务。
        /// </summary>
        public static void FindBattleTask(Battle battle)
        {
            // Tasks are only looked for when the player is the attacker.
            if (battle.PlayerSide != BattleSide.Attack) return;

            var play = GameData.CurrentPlay;
            // Tasks are ranked by type minus 100 times reward, so higher rewards sort first and
            // type orders tasks within a reward; e.g. reward 2, type 3 scores -197, ahead of
            // reward 1, type 1 at -99. Only tasks with no city, or for the target city, qualify.
            var task = (from t in play.Tasks.OrderBy(t => (int)t.Type - (int)t.Reward * 100)
                        where (t.Type == TaskType.FightGeneral || t.Type == TaskType.RescueGeneral
                            || t.Type == TaskType.SearchGeneral)
                            && (t.RelatedCityId == CityId.None || t.RelatedCityId == battle.TargetCity.Id)
                        select t).FirstOrDefault();
            if (task == null) return;

            // 添加目标武将。
            battle.BindTask(task);
            switch (task.Type)
            {
                case TaskType.RescueGeneral:
                    var taggedGeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                    // The rescued general joins the player's corps hidden, with priority 20000 and
                    // unable to flee.
                    var taggedArmy = battle.PlayerCorps.Join(taggedGeneral);
                    taggedArmy.Hide();
                    taggedArmy.Priority = 20000;
                    taggedArmy.CanFlee = false;
                    break;
                case TaskType.SearchGeneral:
                    var searchedGeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                    var searchedArmy = battle.PlayerCorps.Join(searchedGeneral);
                    searchedArmy.Hide();
                    break;
                case TaskType.FightGeneral:
                    var wantedGeneral = GameData.GetGeneralById(task.RelatedGeneralId);
                    // The wanted general joins the AI corps hidden and unable to flee, and is
                    // restored to full and made visual.
                    var army = battle.AICorps.Join(wantedGeneral);
                    army.Hide();
                    army.CanFlee = false;
                    army.General.Full();
                    army.General.IsVisual = true;
                    break;
            }
        }
    }
}
