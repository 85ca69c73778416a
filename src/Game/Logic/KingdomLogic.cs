/*
 * Game rules for kingdoms: monthly command counts, alliances, extinction, succession of kings and
 * player or AI checks. An alliance is stored once, in the proposer's Diplomacies list, and
 * IsAlliance searches both lists. That is why MakeAlliance adds one entry while RemoveAlliance
 * clears both sides. Succession runs from AlterKingBy into either AlterKing or ExtinctBy, with
 * cities and generals found through the id-based DataExtension helpers.
 */
using System;
using System.Linq;

using Game.Core;
using Game.Data;


namespace Game.Logic
{
    /// <summary>
    /// 游戏势力逻辑处理中心
    /// </summary>
    public static class KingdomLogic
    {
        /// <summary>
        /// 每个势力每月能发出的指令数量
        /// </summary>
        /// <returns></returns>
        public static int GetCommandCount(this Kingdom kingdom)
        {
            int cityCount = kingdom.GetCities().Length;
            int commandCount = CoreMethod.Kingdom_GetCommandCount(cityCount);
            // The base count depends only on how many cities the kingdom holds; SkillLogic may
            // then adjust it.
            return SkillLogic.ApplyKingdomCommandCount(kingdom, commandCount);
        }

        /// <summary>
        /// 索取同盟的要求
        /// </summary>
        public static bool AskAlliance(this Kingdom kingdom, Kingdom target, General operater, out CityResource requirement)
        {
            return CoreMethod.Kingdom_AskAlliance(kingdom, target, operater, out requirement);
        }

        /// <summary>
        /// 两个势力之间所缔结同盟的实际操作
        /// </summary>
        public static void MakeAlliance(this Kingdom kingdom, Kingdom target, General operater = null, CityResource requirement = null)
        {
            // The IsAlliance check stops a second entry for a pair already allied, and the
            // identity check stops a kingdom allying itself.
            if (kingdom != null && target != null && kingdom != target && !kingdom.IsAlliance(target))
            {
                //创建势力外交关系
                var diplomacy = new KingdomDiplomacy() { TagertKingdomId = target.Id, Type = KingdomDiplomacyType.Alliance, SignMonths = 12, LeftMonths = 12 };
                kingdom.Diplomacies.Add(diplomacy);

                if (operater != null && requirement != null)
                {
                    // Payment is taken from the operating general's city only when both a general
                    // and a requirement are given.
                    CityLogic.RemoveResource(operater.GetCity(), requirement);
                }

                if (operater != null && !kingdom.IsAI())
                {
                    // Only generals acting for the player's kingdom get the diplomacy counter.
                    operater.Career.DiplomacySuccess++;
                }
            }
        }
        /// <summary>
        /// 两个势力解除同盟的实际操作
        /// </summary>
        public static void RemoveAlliance(this Kingdom kingdom, Kingdom target)
        {
            if (kingdom != null && target != null && kingdom != target && kingdom.IsAlliance(target))
            {
                //在双放势力的外交清单中移除彼此
                kingdom.Diplomacies.RemoveAll(d => d.TagertKingdomId == target.Id && d.Type == KingdomDiplomacyType.Alliance);
                target.Diplomacies.RemoveAll(d => d.TagertKingdomId == kingdom.Id && d.Type == KingdomDiplomacyType.Alliance);
            }
        }

        /// <summary>
        /// 多个势力之间同时缔结同盟作为初始状态
        /// </summary>
        public static void MakeAlliances(Kingdom[] kingdoms)
        {
            foreach (Kingdom kingdom in kingdoms)
            {
                foreach (Kingdom target in kingdoms)
                {
                    // Every ordered pair is tried, but self pairs are skipped and the reverse
                    // direction already counts as allied. Each pair therefore ends with one entry;
                    // three kingdoms give three entries.
                    kingdom.MakeAlliance(target);
                }
            }
        }

        /// <summary>
        /// 多个势力之间同时取消同盟作为初始状态
        /// </summary>
        public static void RemoveAlliances(Kingdom[] kingdoms)
        {
            foreach (Kingdom kingdom in kingdoms)
            {
                foreach (Kingdom target in kingdoms)
                {
                    // The first direction removes entries from both lists, so the reverse call
                    // finds no alliance and does nothing.
                    kingdom.RemoveAlliance(target);
                }
            }
        }
        /// <summary>
        /// 检测两个势力之间是否缔结同盟
        /// </summary>
        public static bool IsAlliance(this Kingdom kingdom, Kingdom targetKingdom, int leftMonth = 0)
        {
            if (kingdom == null || targetKingdom == null)
                return false;
            // Any diplomacy entry naming the other kingdom counts, whatever its Type. leftMonth
            // sets how many months must remain: 3 means at least 4 must be left.
            return kingdom.Diplomacies.Any(d => d.TagertKingdomId == targetKingdom.Id && d.LeftMonths > leftMonth) ||
                   targetKingdom.Diplomacies.Any(d => d.TagertKingdomId == kingdom.Id && d.LeftMonths > leftMonth);
        }
        /// <summary>
        /// 灭亡势力
        /// </summary>
        public static void ExtinctBy(this Kingdom kingdom, Kingdom attacker)
        {
            // Only the status changes here; the kingdom's cities and their generals are left as
            // they are.
            kingdom.Status = KingdomStatus.Extinct;         // 更改势力状态
            if (attacker != null)                           // 非叛乱灭亡的情况
            {
                // 所有武将对进攻方好感度下降
                foreach (General general in kingdom.GetGenerals())
                {
                    // Every employed general in the fallen kingdom's cities has its relationship
                    // with the attacker shifted by -6.
                    general.AddRelationshipWithKingdom(attacker, -6);
                }
            }
            // 解雇已登场且以加入本势力方式出场的武将
            var toDismiss = GameData.GetActiveGenerals().Where(g => g.Status == GeneralStatus.Started && g.StartMothod == GeneralStartMethod.Join && g.StartRelatedId == kingdom.Id);
            // For the Join start method, StartRelatedId names the kingdom joined. Generals who
            // were to join this kingdom and are still in Started status lose it, so they are
            // dismissed.
            foreach (General general in toDismiss)
            {
                general.Dismiss();
            }
        }
        /// <summary>
        /// 更换主公
        /// </summary>
        public static void AlterKingBy(this Kingdom kingdom, Kingdom attacker)
        {
            // 检查君主是否仍在本势力任职，否则从本势力武将中选出新君主
            General king = kingdom.GetKing();
            // The king is replaced only when missing, not employed, or stationed in another
            // kingdom's city; otherwise nothing happens.
            if (king == null || king.Status != GeneralStatus.Employed || king.GetKingdom() != kingdom)
            {
                // A candidate scores 300 when its name starts with the same character as the
                // kingdom's name, which begins with the current king's name. To that it adds three
                // times its loyalty plus its Score. Loyalty 80 and Score 400 give 640, or 940 with
                // a matching first character.
                General newKing = kingdom.GetGenerals().OrderByDescending(g => (g.Name[0] == kingdom.Name[0] ? 300 : 0) + g.Loyal * 3 + g.Score).FirstOrDefault();
                if (newKing == null)	// 灭亡
                {
                    // With no employed general left, the kingdom falls to the attacker, or to
                    // rebellion when the attacker is null.
                    kingdom.ExtinctBy(attacker);
                }
                else
                { 
                    kingdom.AlterKing(newKing);
                }
            }
        }
        /// <summary>
        /// 更换主公
        /// </summary>
        public static void AlterKing(this Kingdom kingdom, General newKing)
        {
            //判断参数合法性
            General oldKing = kingdom.GetKing();
            // The new king must differ from the current one, be employed and serve in a city of
            // this kingdom; otherwise nothing changes.
            if (newKing != null && newKing != oldKing && newKing.Status == GeneralStatus.Employed && newKing.GetKingdom() == kingdom)
            {
                //旧君主忠诚减半，新君主忠诚设为100
                if (oldKing != null)
                    oldKing.Loyal /= 2;
                // The old king's halving uses integer division, so loyalty 75 becomes 37.
                newKing.Loyal = 100;

                //设置势力君主
                kingdom.KingGeneralId = newKing.Id;
                // Renaming keeps the king-name-plus-军 form that the first-character match in
                // AlterKingBy compares against.
                kingdom.Name = newKing.Name + "军";

                //所在城池自动设置太守
                CityLogic.AutoAssignLeader(newKing.GetCity());

                //加入君主忠诚度机制，大臣随机减少忠诚度，忠诚度与君主道德相关
                if (GameDifficulty.LowerThanMarshal)
                {
                    foreach (General general in kingdom.GetGenerals())
                    {
                        // The new king is skipped, so its loyalty stays at 100.
                        if (general != newKing)
                        {
                            // Each other general's loyalty is drawn between loyalty × morality /
                            // 100 and its current loyalty. With a new king of morality 60, loyalty
                            // 80 becomes a value from 48 to 80; morality 100 keeps it at 80.
                            general.Loyal = GameMath.Rand(general.Loyal * newKing.Morality / 100, general.Loyal);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 检测势力是否为AI控制（非玩家势力）
        /// </summary>
        public static bool IsAI(this Kingdom kingdom)
        {
            // The comparison is by reference with the player kingdom, so every other kingdom, and
            // null, counts as AI.
            return kingdom != GameData.CurrentPlay.PlayerKingdom;
        }
        /// <summary>
        /// 检测势力是玩家当前要攻击的目标势力
        /// </summary>
        public static bool IsTarget(this Kingdom kingdom)
        {
            // Null is never the target.
            return kingdom != null && kingdom.Id == GameData.CurrentPlay.TargetKingdomId;
        }
    }
}
