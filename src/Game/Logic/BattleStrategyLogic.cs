/*
 * Runs a battle strategy from check to cast. CheckStrategyUsable tests terrain, distance and
 * target state. CheckStrategySuccess rolls the outcome. CalStrategyDamages builds one
 * BattleStrategyDamage per affected army. CastStrategy applies those records and queues delayed
 * effects that share one Guid. After that, CalculateDelayStrategy rolls the pending damage, and
 * FinalizeDelayStrategy applies it once per turn until the countdown runs out. Each stage passes
 * its result through a SkillLogic hook that can change it.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using Game.Core;

namespace Game.Logic
{
    static class BattleStrategyLogic
    {
        public static BattleStrategy CurrentStrategy;
        /// <summary>
        /// Resets the shared static CurrentStrategy to None. Nothing else in this class reads or
        /// writes it.
        /// </summary>
        public static void Initialize()
        {
            CurrentStrategy = BattleStrategy.None;
        }
        //是否满足使用条件
        public static bool CheckStrategyUsable(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            // Starts true, so a strategy with no case in the switch, such as Thunder, counts as
            // usable unless the skill hook says otherwise.
            bool usage = true;
            TerrainType targetTerrain = target.Terrain;
            BattleArmy[] targetFriends = BattleFieldLogic.GetAroundFriendAmies(target);
            // The surrounding friendly armies that are not in a castle.
            int friendsOutsideCastle = targetFriends.Count(a => a.Terrain != TerrainType.Castle);
            TerrainType casterTerrain = caster.Terrain;
            // Besides Range returning 1, both armies must share a row or a column, so an army that
            // is only diagonally adjacent does not qualify.
            bool distanceOne = Point.Range(caster.Location, target.Location) == 1 && (caster.Location.X == target.Location.X || caster.Location.Y == target.Location.Y);
            // Open ground means plain, hospital, school or weapon tiles. Several cases below widen
            // it with forest or mountain.
            bool terrainOpen = targetTerrain == TerrainType.Plain || targetTerrain == TerrainType.Hopital || targetTerrain == TerrainType.School || targetTerrain == TerrainType.Weapon;
            bool targetHasArmy = target.General.Army > 0;
            bool targetHasStamina = target.General.CurrentStamina > 0;
            //通用条件-智略范围,友方相连数量
            switch (strategy)
            {
                case BattleStrategy.Befriend: usage = !target.IsLeader && targetTerrain != TerrainType.Castle; break;
                case BattleStrategy.Fire: usage = (terrainOpen || targetTerrain == TerrainType.Forest) && targetHasArmy; break;
                case BattleStrategy.Voodoo: usage = (terrainOpen || targetTerrain == TerrainType.Forest || targetTerrain == TerrainType.Mounain) && targetHasArmy; break;
                case BattleStrategy.Trap: usage = (targetTerrain == TerrainType.Mounain || targetTerrain == TerrainType.Forest) && targetHasStamina; break;
                case BattleStrategy.Hit:
                case BattleStrategy.False: usage = (targetTerrain == TerrainType.Mounain || targetTerrain == TerrainType.Forest) && targetHasArmy; break;
                case BattleStrategy.Water: usage = targetTerrain == TerrainType.River && targetHasArmy; break;
                case BattleStrategy.FireArrow: usage = target.IsLeader && targetTerrain != TerrainType.Castle && target.Corps.Food > 0; break;//队长且非城里
                case BattleStrategy.TurnKill: usage = targetTerrain == TerrainType.Castle && distanceOne && targetHasArmy; break;
                case BattleStrategy.Together: usage = (targetTerrain == TerrainType.Mounain || targetTerrain == TerrainType.Forest) && friendsOutsideCastle > 0; break;
                case BattleStrategy.Rock: usage = (casterTerrain == TerrainType.Castle || casterTerrain == TerrainType.Mounain) && distanceOne && targetHasArmy && targetHasStamina; break;//目标体力>0，兵力>0，主城或山地，与目标相邻
                // The target must be on a river, and at least one of its neighbouring friendly
                // armies must also be on a river.
                case BattleStrategy.Chain: int waterAroundCount = targetFriends.Count(a => a.Terrain == TerrainType.River); usage = targetTerrain == TerrainType.River && waterAroundCount > 0; break;//距离河1个距离
                case BattleStrategy.Flood: usage = targetTerrain == TerrainType.River; break;
                case BattleStrategy.Ambush: usage = casterTerrain == TerrainType.Forest && caster.General.Army >= 100; break;//自身兵力>=100，森林
                case BattleStrategy.CrossBow: usage = casterTerrain == TerrainType.Castle && distanceOne && targetHasArmy; break;//目标兵力>0，主城，与目标相邻
                case BattleStrategy.Flame: usage = (terrainOpen || targetTerrain == TerrainType.Forest) && friendsOutsideCastle > 0; break;
            }
            //技能修正使用条件
            return SkillLogic.ApplyBattleStrategyUsable(caster, target, strategy, targetFriends, usage);
        }
        //检查是否使用成功
        public static bool CheckStrategySuccess(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            //技能里直接设定成功几率
            int successRate = CoreMethod.Battle_StrategySuccessRate(caster, target, strategy);
            bool success = GameMath.Rate(successRate, 100);
            // success is passed by ref, so skills can overturn the roll in either direction.
            SkillLogic.ApplyBattleStrategySuccess(caster, target, strategy, ref success);
            // Only non-AI generals have successes counted in their career stats.
            if (success && !caster.General.IsAI)
            {
                caster.General.Data.Career.StrategySuccess++;
            }
            return success;
        }
        //计算目标受到的伤害及效果
        public static BattleStrategyDamage[] CalStrategyDamages(BattleArmy caster, BattleArmy target, BattleStrategy strategy)
        {
            //计算目标的属性影响
            List<BattleStrategyDamage> damages = new List<BattleStrategyDamage>();
            // The chosen target always comes first and is the only record built with IsMainTarget
            // true.
            damages.Add(new BattleStrategyDamage(caster, target, true));
            //计算涉及范围
            List<BattleArmy> aroundArmies = new List<BattleArmy>();
            // Only Together, Chain, Flood and Flame add extra recipients. Every other strategy
            // hits the target alone.
            if (strategy == BattleStrategy.Together)
            {
                aroundArmies.AddRange(BattleFieldLogic.GetAroundFriendAmies(target));
            }
            else if (strategy == BattleStrategy.Chain)
            {
                aroundArmies.AddRange(BattleFieldLogic.GetConnectFriendAmies(target, new TerrainType[] { }, false));
            }
            else if (strategy == BattleStrategy.Flood)
            {
                aroundArmies.AddRange(BattleFieldLogic.GetConnectFriendAmies(target, new TerrainType[] { }, false));
            }
            else if (strategy == BattleStrategy.Flame)
            {
                //和相连的部队，距离决定成功输出。
                aroundArmies.AddRange(BattleFieldLogic.GetConnectFriendAmies(target, new TerrainType[] { TerrainType.Castle }, false));
            }
            // Extra recipients get their own records with IsMainTarget false, so each is scaled by
            // the same caster damage rate.
            damages.AddRange(aroundArmies.Select(a => new BattleStrategyDamage(caster, a, false)));
            //处理属性影响
            foreach (BattleStrategyDamage damage in damages)
            {
                #region 各战法计算公式规则
                //兵力降低部分用智力代入公式，减少差距，扩大智力功用
                //兵力受到降低部分的公式
                int armyDamage = 0;
                if (strategy == BattleStrategy.Fire || strategy == BattleStrategy.Together || strategy == BattleStrategy.TurnKill)
                {
                    // Multiplying before dividing truncates the result only once. With
                    // Intelligence 80, a roll of 11 and Level 5: 880 / 10 + 4 + 30 = 122.
                    armyDamage = caster.General.Intelligence * GameMath.Rand(9, 13) / 10 + (caster.General.Level - 1) + 30;
                }
                if (strategy == BattleStrategy.Water || strategy == BattleStrategy.Flood)
                {
                    armyDamage = caster.General.Intelligence * GameMath.Rand(20, 26) / 10 + (caster.General.Level - 1) + 7;
                }
                if (strategy == BattleStrategy.Hit || strategy == BattleStrategy.Rock)
                {
                    armyDamage = caster.General.Force * GameMath.Rand(14, 20) / 10;
                }
                if (strategy == BattleStrategy.Flame)
                {
                    armyDamage = caster.General.Intelligence * GameMath.Rand(30, 35) / 10;
                    if (GameDifficulty.HigherThanGeneral)
                    {
                        // On higher difficulty, damage falls with distance from the main target,
                        // using a divisor clamped to between 1 and 10. The main target itself has
                        // distance 0, so its divisor is 1. A Distance of 2 divides the damage by
                        // 3.
                        armyDamage /= GameMath.Clamp(Point.Distance(target.Location, damage.Reciever.Location) + 1, 1, 10);
                    }
                }
                if (strategy == BattleStrategy.CrossBow)
                {
                    armyDamage = GameMath.Rand(150, 349) + (caster.General.Intelligence + caster.General.Force) / 2;
                }
                if (strategy == BattleStrategy.Ambush)
                {
                    // Ambush costs the caster 100 of its own troops and sets no army damage, so
                    // the recipient's ArmyReduce stays at -1.
                    damage.SelfArmyReduce = 100;
                }
                if (strategy == BattleStrategy.TurnKill)
                {
                    damage.SelfArmyReduce = GameMath.Rand(50, 100);
                }
                if (strategy == BattleStrategy.Voodoo)
                {
                    // Intelligence of 99 or more doubles the roll.
                    armyDamage = GameMath.Rand(50, 150) * (caster.General.Intelligence >= 99 ? 2 : 1);
                }
                if (armyDamage > 0)
                    damage.ArmyReduce = GameMath.Cut(damage.Reciever.General.Army, armyDamage, 0);

                //体力伤害部分
                if (strategy == BattleStrategy.Trap || strategy == BattleStrategy.Rock)
                {
                    // With a roll of 6, Level 5, Intelligence 80 and Force 70: 6 * (4 + 150 / 10)
                    // / 10 = 6 * 19 / 10 = 11.
                    int stamina = GameMath.Rand(5, 7) * (caster.General.Level - 1 + (caster.General.Intelligence + caster.General.Force) / 10) / 10;
                    damage.StaminaReduce = GameMath.Cut(damage.Reciever.General.CurrentStamina, stamina, 1);
                }
                //粮草降低部分
                if (strategy == BattleStrategy.FireArrow)
                {
                    //粮草 10-14 %，加 智力 / 5 点粮草的伤害
                    damage.FoodReduce = damage.Reciever.Corps.Food * GameMath.Rand(10, 14) / 100 + caster.General.Intelligence / 5;
                }
                //附加效果
                if (strategy == BattleStrategy.False)
                {
                    // Stop turns are plain values and are not scaled by the caster's army.
                    damage.StopTurn = GameMath.Rand(1, 2);
                }
                if (strategy == BattleStrategy.Chain)
                {
                    damage.StopTurn = 2;
                }
                if (strategy == BattleStrategy.Voodoo)
                {
                    // On higher difficulty the roll's upper bound is 2 instead of 3. Intelligence
                    // of 99 or more adds 2 more turns.
                    damage.StopTurn = GameMath.Rand(1, GameDifficulty.HigherThanGeneral ? 2 : 3) + (caster.General.Intelligence >= 99 ? 2 : 0);
                }
                // Befriend adds no extra recipients, so only the main target's record can carry
                // Betray.
                damage.Betray = strategy == BattleStrategy.Befriend;
                #endregion
            }
            //应用更改部分,所有伤害重新计算结束后，应用技能规则
            SkillLogic.ApplyBattleStrategyDamage(caster, target, strategy, damages);

            return damages.ToArray();
        }
        public static void CastStrategy(BattleArmy caster, BattleStrategyDamage[] damages, BattleStrategy strategy)
        {
            int experience = 0;
            // Every delayed entry this cast creates shares this id, so FinalizeDelayStrategy can
            // later clear them all together.
            string id = System.Guid.NewGuid().ToString();
            BattleStrategyDamage mainDamage = damages.FirstOrDefault(d => d.IsMainTarget);
            foreach (BattleStrategyDamage damage in damages)
            {
                //计策技能效果应用
                #region 各种计策的专用规则修改
                if (damage.SelfArmyRestore > 0)
                {
                    caster.General.Army += damage.SelfArmyRestore;
                }
                if (damage.SelfArmyReduce > 0)
                {
                    caster.General.Army -= damage.SelfArmyReduce;
                }
                //计策技能效果应用
                if (damage.ArmyReduce > 0)
                {
                    damage.Reciever.General.Army -= damage.ArmyReduce;
                    // Experience adds up the scaled army and stamina losses across all recipients.
                    // Food loss adds none.
                    experience += damage.ArmyReduce;
                }
                if (damage.StaminaReduce > 0)
                {
                    damage.Reciever.General.CurrentStamina -= damage.StaminaReduce;
                    experience += damage.StaminaReduce;
                }
                if (damage.FoodReduce > 0)
                {
                    // No more food burns than the corps has left, also after skills raised the loss.
                    damage.Reciever.Corps.Food -= GameMath.Cut(damage.Reciever.Corps.Food, damage.FoodReduce);
                }
                #endregion

                if (damage.Betray)
                {
                    _befriendBattleArmy(caster, damage.Reciever);
                }
                //设定暂停计策的效果(多个部队分量不一样)
                if (strategy == BattleStrategy.False || strategy == BattleStrategy.Chain || strategy == BattleStrategy.Voodoo)
                {
                    if (damage.StopTurn > 0)
                    {
                        damage.Reciever.AddDelayStrategy(new BattleDelayStrategy()
                        {
                            Id = id,
                            Type = BattleDelayStrategyType.Debuff,
                            CastGeneralId = caster.General.Data.Id,
                            Location = damage.Reciever.Location,
                            Stop = true,
                            Strategy = strategy,
                            Turn = damage.StopTurn,
                            Damage = damage.ArmyReduce,
                            MainTarget = damage.IsMainTarget
                        });
                    }
                }
                //设定附加计策伤害
                if (strategy == BattleStrategy.Ambush)
                {
                    // One Trigger entry is placed on the caster for each terrain point connected
                    // to the recipient's tile. All of them share the cast id and have Turn 0.
                    Point[] connectLocations = BattleFieldLogic.GetConnectTerrainPoints(damage.Reciever.Location);
                    foreach (Point connectLocation in connectLocations)
                    {
                        caster.AddDelayStrategy(new BattleDelayStrategy()
                        {
                            Id = id,
                            Type = BattleDelayStrategyType.Trigger,
                            CastGeneralId = caster.General.Data.Id,
                            Location = connectLocation,
                            Stop = false,
                            Strategy = strategy,
                            Turn = 0,
                            MainTarget = damage.IsMainTarget
                        });
                    }
                }

                if (strategy == BattleStrategy.Thunder)
                {
                    // This Damage is overwritten when CalculateDelayStrategy later rolls the
                    // Thunder amount.
                    damage.Reciever.AddDelayStrategy(new BattleDelayStrategy()
                    {
                        Id = id,
                        Type = BattleDelayStrategyType.Debuff,
                        CastGeneralId = caster.General.Data.Id,
                        Location = damage.Reciever.Location,
                        Stop = false,
                        Strategy = strategy,
                        Turn = 0,
                        Damage = damage.ArmyReduce,
                        MainTarget = damage.IsMainTarget
                    });
                }

                //无法撤退状态
                if (damage.Reciever.General.HasBuff(BuffSource.Skill, (short)SkillRule.CannotLeave))
                {
                    damage.Reciever.Flee(null);
                }

            }
            //施术者获得经验
            CoreMethod.General_GetExperience(caster.General.Data, experience);
            caster.SpendActionPoint(CoreMethod.Battle_GetStrategyCost(caster, strategy));

            if (!caster.Corps.IsAI)
            {
                // The career kill count sums the scaled army losses of every record with a
                // positive value.
                caster.General.Data.Career.ArmyKillByStategy += damages.Where(d => d.ArmyReduce > 0).Sum(d => d.ArmyReduce);
            }
            //特殊武将计策事件
            GeneralWrapper recieverGeneral = mainDamage.Reciever != null ? mainDamage.Reciever.General : null;
            // The special-general hook gets the caster, the main recipient's general data and the
            // total experience.
            SpecialGeneralLogic.ApplyAfterBattleStrategy(caster.General.Data, recieverGeneral.Data, experience);
        }
        /// <summary>
        /// Moves the target's general into the caster's city and corps. Its loyalty becomes 79
        /// minus its current loyalty, so a General.Loyal of 30 gives Data.Loyal 49.
        /// </summary>
        static void _befriendBattleArmy(BattleArmy caster, BattleArmy target)
        {
            target.General.Data.CityId = caster.General.Data.CityId;
            target.General.Data.Loyal = 79 - target.General.Loyal;
            target.ChangeCorps(caster.Corps);
        }
        /// <summary>
        /// Rolls fresh damage for Voodoo, Ambush and Thunder, replacing whatever Damage the entry
        /// held. Other strategies keep their stored Damage. These amounts go straight onto the
        /// entry and are not scaled by the caster's army. With Ambush, a roll of 35 and caster
        /// Intelligence 80 gives 35 * 80 / 10 = 280, before the Cut against the target's army.
        /// Thunder's roll is not capped by Cut.
        /// </summary>
        public static void CalculateDelayStrategy(BattleDelayStrategy delayDamage, BattleArmy target)
        {
            if (delayDamage.Strategy == BattleStrategy.Voodoo)
            {
                int damage = GameMath.Rand(80, 150);
                delayDamage.Damage = GameMath.Cut(target.General.Army, damage, 0);
            }
            if (delayDamage.Strategy == BattleStrategy.Ambush)
            {
                int damage = GameMath.Rand(30, 40) * delayDamage.CastGeneral.Intelligence / 10;
                delayDamage.Damage = GameMath.Cut(target.General.Army, damage, 0);
            }
            if (delayDamage.Strategy == BattleStrategy.Thunder)
            {
                delayDamage.Damage = GameMath.Rand(10, 400);
            }
            SkillLogic.ApplyDelayStrategy(delayDamage, target);
        }
        //每回合调用，以保证持续伤害和计时机制的计算
        public static void FinalizeDelayStrategy(BattleArmy target, BattleDelayStrategy delayDamage)
        {
            short currentTurn = BattleLogic.Current.Turn;
            // AffectTurn stops an entry from applying twice in one turn. Turn counts down, and the
            // entry is removed once it drops below 0. So an entry with Turn 2 applies three times
            // (2, 1, 0), and an entry with Turn 0 applies once.
            if (currentTurn > delayDamage.AffectTurn && delayDamage.Turn >= 0)
            {
                if (delayDamage.Damage > 0)
                {
                    target.General.Army -= delayDamage.Damage;
                    CoreMethod.General_GetExperience(delayDamage.CastGeneral, delayDamage.Damage);
                    // Only casters whose kingdom is not AI have the kills counted in their career
                    // stats.
                    if (!KingdomLogic.IsAI(delayDamage.CastGeneral.GetKingdom()))
                    {
                        delayDamage.CastGeneral.Career.ArmyKillByStategy += delayDamage.Damage;
                    }
                }
                delayDamage.Turn--;
                delayDamage.AffectTurn = BattleLogic.Current.Turn;
                if (delayDamage.Turn < 0)
                {
                    // Removes every entry with this cast's id from both the target's corps and its
                    // opposing corps, so all records from one cast end together.
                    target.Corps.ClearDelayStrategy(delayDamage.Id);
                    target.Corps.OppenontCorps.ClearDelayStrategy(delayDamage.Id);
                }
            }
        }
    }
}
