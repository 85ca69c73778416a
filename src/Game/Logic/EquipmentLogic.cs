/*
 * Rules for equipment: CheckEquipmentAvaiable reads keyed values from an equipment's Feature
 * through GameData.GetSpecialProperty and gates the item by holder count, general stats and city.
 * GetAvailableEquipments and the random-event generator both filter through that check. ToGeneral
 * puts an item in a general's weapon or armor slot, and GetExtraProperties turns ExtraProperties
 * entries into a fixed or random integer that ApplyExtraPropertyForGeneralWrapper loads into a
 * buff. GenerateMysticalEquipmentEvent may give one item to an AI general or place it with a city
 * merchant, recording an event and, for merchants, a purchase task; setting the item's CityId
 * there ties later city checks to that city.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Data;
using GameFramework;

namespace Game.Logic
{
    /// <summary>
    /// 装备逻辑
    /// </summary>
    static class EquipmentLogic
    {
        /// <summary>
        /// 分配装备
        /// </summary>
        public static void ToGeneral(this Equipment equipment, General general)
        {
            // isArmor picks the slot; the general's other slot is left as it is, and no other
            // general's slot is touched here.
            if (equipment.isArmor) {
                general.ArmorId = equipment.Id;
            } else {
                general.WeaponId = equipment.Id;
            }

            // Runs only after the slot is set, passing the current play and this equipment to
            // GameTaskLogic.CloseTaskByEquipment.
            GameTaskLogic.CloseTaskByEquipment(GameData.CurrentPlay, equipment);
        }
        
        /// <summary>
        /// 获得当前可用的装备
        /// </summary>
        public static Equipment[] GetAvailableEquipments(EquipmentGainMethod method, EquipmentType type, City city, General general = null)
        {
            // Starts from GameData's list for the gain method and type and keeps only items that
            // pass every check for the given city and optional general; with general null the stat
            // checks are skipped.
            return GameData.GetEquipmentsByType(method, type)
                .Where(e => CheckEquipmentAvaiable(e, city, general))
                .ToArray();
        }
        
        /// <summary>
        /// 检查装备是否可用
        /// </summary>
        private static bool CheckEquipmentAvaiable(Equipment equipment, City city = null, General general = null)
        {
            // A null item is unavailable and skips every later check, since each block below tests
            // available first.
            bool available = equipment != null;
            
            int number = 0;
            // When Feature has an O value, the item stays available only while fewer than that
            // many real generals hold it in either slot; e.g. O=1 with one holder already makes it
            // unavailable.
            if (available && GameData.GetSpecialProperty<int>(equipment.Feature, "O", out number)) {
                available &= GameData.GetRealGenerals().Count(g => g.WeaponId == equipment.Id || g.ArmorId == equipment.Id) < number;
            }
            
            // The G, M, I, F, L and KING checks apply only when a general is passed; an item with
            // none of these keys passes this block.
            if (available && general != null) {
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "G", out number)) {
                    // G requires the general's Id to equal the value exactly.
                    available &= general.Id == number;
                }
                
                // M, I, F and L are minimums: with I=80 a general of intelligence 79 fails and one
                // of 80 passes.
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "M", out number)) {
                    available &= general.Morality >= number;
                }
                
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "I", out number)) {
                    available &= general.Intelligence >= number;
                }
                
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "F", out number)) {
                    available &= general.Force >= number;
                }
                
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "L", out number)) {
                    available &= general.Level >= number;
                }
                
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "L", out number)) {
                    available &= general.Level >= number;
                }
                
                // Only the presence of KING matters; its value is read into number but never
                // compared.
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "KING", out number)) {
                    available &= general.IsKing;
                }
            }

            // City checks run only when a city is passed, and a C value takes precedence over the
            // item's own CityId.
            if (available && city != null) {
                if (GameData.GetSpecialProperty<int>(equipment.Feature, "C", out number)) {
                    available &= city.Id == number;
                } else if (equipment.CityId > 0) {
                    // A positive CityId, such as the one a merchant event assigns, restricts the
                    // item to that city.
                    available &= city.Id == equipment.CityId;
                } else {
                    // With no C key and no CityId, available is still true at this point, so the
                    // result is simply whether the item lacks the T key.
                    available = !equipment.IsSpecial();
                }
            }
            
            return available;
        }
        
        /// <summary>
        /// 判断装备是否专属
        /// </summary>
        public static bool IsSpecial(this Equipment equipment)
        {
            // An item is special when its Feature has a T key; the parsed value is ignored, and a
            // null item is never special.
            int number = 0;
            return equipment != null && GameData.GetSpecialProperty<int>(equipment.Feature, "T", out number);
        }
        
        /// <summary>
        /// 获取特殊属性
        /// </summary>
        public static int GetExtraProperties(this Equipment equipment, string name)
        {
            // Returns 0 when the key is missing or its list is empty, the single value for a
            // one-element list, and otherwise a GameMath.Rand draw between the first two values,
            // so repeated calls can differ; e.g. [5, 10] yields a value from 5 to 10 within Rand's
            // bounds.
            int property = 0;
            int[] properties = new int[0];
            if (GameData.GetSpecialProperty<int[]>(equipment.ExtraProperties, name, out properties)) {
                if (properties.Length == 1) {
                    property = properties[0];
                } else if (properties.Length >= 2) {
                    property = GameMath.Rand(properties[0], properties[1]);
                }
            }
            return property;
        }
        
        /// <summary>
        /// 奇遇事件
        /// </summary>
        public static void GenerateMysticalEquipmentEvent(GamePlay play, List<GameEvent> events)
        {
            //高级难度大于5年的奇遇
            if (GameDifficulty.HigherThanMarshal && play.PassYear <= 5) return;
            
            int rate = 0;
            // Every equipment of every type is scanned in list order, and each of the three
            // branches below ends the loop once it records an event, so one call adds at most one
            // event.
            Equipment[] equipments = GameData.GetAllEquipments(EquipmentType.All);
            foreach(Equipment equipment in equipments) {
                // Items without an A value never take part; A is the base chance.
                if (!GameData.GetSpecialProperty<int>(equipment.Feature, "A", out rate)) {
                    continue;
                }
                
                // The chance out of 10000 adds PassYear*10 up to year 15 and PassYear*100 after
                // that, plus 2000 in debug mode; e.g. A=50 gives 50+150=200 in year 15 but
                // 50+1600=1650 in year 16.
                if (!GameMath.Rate(rate + (play.PassYear <= 15 ? play.PassYear * 10 : play.PassYear * 100) + (GameInstance.DebugMode ? 2000 : 0), 10000)) {
                    continue;
                }
                
                //武将奇遇
                if (equipment.GainMethod == EquipmentGainMethod.General) {
                    // Candidates are AI-kingdom generals who hold no special weapon or armor and
                    // meet this item's general checks; IsSpecial is false for a null item, so an
                    // empty slot does not exclude a general.
                    Game.Data.General[] generals = GameData.GetEmployedGenerals().Where(g => g.GetKingdom().IsAI()
                                                    && !g.GetWeapon().IsSpecial() && !g.GetArmor().IsSpecial()
                                                    && CheckEquipmentAvaiable(equipment, null, g))
                                                .ToArray();
                    
                    // If no general qualifies, the loop moves on to the next item instead of
                    // stopping.
                    if (generals.Length > 0) {
                        General general = GameMath.RandomItem(generals);
                        // The item goes into the chosen general's slot before the weapon adaption
                        // is set from its Type, and the event names that general and their city.
                        equipment.ToGeneral(general);
                        general.SetWeaponAdaption(equipment.Type);
                        string description = string.Format("传闻在经历了奇遇之后,{0}获取了传奇装备{1},声名大振!", UIHelper.Success(general.Name), UIHelper.Warning(equipment.Name));
                        events.Add(new GameEvent(GameEventType.MysticalEquipment, "传奇装备") {
                               Reporter = general,
                               RelatedCities = new Game.Data.City[]{general.GetCity()},
                               Description = description
                        });
                        break;
                    }
                }
                
                //城市商店奇遇
                if (equipment.GainMethod == EquipmentGainMethod.CityShop
                    && CheckEquipmentAvaiable(equipment)
                    && equipment.CityId == CityId.None) {
                    // Only cities with a weapon-house market can host the merchant; the item must
                    // still pass the holder-count check and have no city yet, so an item already
                    // placed is not placed again.
                    City[] cities = GameData.GetAllCities().Where(c => c.HasMarket(CityMarket.WeaponHouse)).ToArray();
                    City city = GameMath.RandomItem(cities);
                    // Setting CityId makes later city checks accept the item only in this city.
                    equipment.CityId = city.Id;
                    
                    // The task span is drawn by Rand between 2 and 5 within its bounds, and the
                    // same month count appears in the event text.
                    int month = GameMath.Rand(2, 5);
                    string description = string.Format("据传闻,{0}城中出现了拥有{1}的神秘商人,为期{2}月 ",
                                                       UIHelper.Warning(city.Name),
                                                       UIHelper.Success(equipment.Name),
                                                       UIHelper.Warning(month));
                    string information = string.IsNullOrEmpty(equipment.Comments) ? string.Empty : "传言称" + UIHelper.Warning(equipment.Comments);
                    
                    events.Add(new GameEvent(GameEventType.MysticalEquipment, "神秘装备") {
                               RelatedCities = new City[]{ city },
                               Description = description + information
                    });
                    
                    // The task stores the city, the item and a gain-equipment reward, and it ends
                    // that many months after the current year-month.
                    GameTask task = new GameTask("寻找" + UIHelper.Success(equipment.Name), TaskType.PurchaseEquipment, play.CurrentYearMonth) {
                        EndTime = play.CurrentYearMonth + month,
                        RelatedCityId = city.Id,
                        RelatedEquipmentId = equipment.Id,
                        Reward = TaskReward.GainEquipment,
                        StartComment = string.Format("据传闻,城中出现了拥有{0}的神秘商人\n而坊间盛传一个传说: {1}", UIHelper.Success(equipment.Name), UIHelper.Warning(equipment.Comments))
                    };
                    play.Tasks.Add(task);
    
                    break;
                }
    
                //战场商店奇遇
                if (equipment.GainMethod == EquipmentGainMethod.BattleShop
                    && CheckEquipmentAvaiable(equipment)
                    && equipment.CityId == CityId.None) {
                    // Battle-shop items go only to cities whose battlefield terrain string
                    // contains 'W'; otherwise this branch mirrors the city-shop branch, with a 3
                    // to 6 month span.
                    City[] cities = GameData.GetAllCities().Where(c => GameData.GetBattleFieldById(c.BattleFieldId).Terrain.Contains('W')).ToArray();
                    City city = GameMath.RandomItem(cities);
                    equipment.CityId = city.Id;
                    
                    int month = GameMath.Rand(3, 6);
                    string description = string.Format("据传闻,{0}战场出现了拥有{1}的神秘商队,为期{2}月 ",
                                                       UIHelper.Warning(city.Name),
                                                       UIHelper.Success(equipment.Name),
                                                       UIHelper.Warning(month));
                    string information = string.IsNullOrEmpty(equipment.Comments) ? string.Empty : "|传言称" + UIHelper.Warning(equipment.Comments);
                    
                    events.Add(new GameEvent(GameEventType.MysticalEquipment, "神秘装备") {
                               RelatedCities = new City[]{ city },
                               Description = description + information
                    });
                    
                    GameTask task = new GameTask("寻找" + UIHelper.Success(equipment.Name), TaskType.PurchaseEquipment, play.CurrentYearMonth) {
                        EndTime = play.CurrentYearMonth + month,
                        RelatedCityId = city.Id,
                        RelatedEquipmentId = equipment.Id,
                        Reward = TaskReward.GainEquipment,
                        StartComment = string.Format("据传闻,战场中出现了拥有{0}的神秘商队\n而战场上的士兵们传言: {1}", UIHelper.Success(equipment.Name), UIHelper.Warning(equipment.Comments))
                    };
                    play.Tasks.Add(task);
    
                    break;
                }
            }
        }
        
        public static void ApplyExtraPropertyForGeneralWrapper(this Equipment equipment, GeneralWrapper generalWrap)
        {
            // A null item adds no buff.
            if (equipment == null) return;
            
            GeneralBuff buff = generalWrap.AddBuff(generalWrap.Data.Id, BuffSource.Equipment, equipment.Id, BuffType.Self, false);
            buff.Force = equipment.GetExtraProperties("F");
            buff.Intelligence = equipment.GetExtraProperties("I");
        }
    }
}
