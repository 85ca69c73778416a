/*
 * Extension lookups that turn the id fields of cities, kingdoms and generals into the objects held
 * in GameData, and read enum descriptions. Each method resolves ids again on every call and keeps
 * no cache, so results follow the current state of GameData. A general's kingdom is found through
 * its city, and a city's kingdom through its KingdomId.
 */
using UnityEngine;
using Game.Data;
using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace Game.Data
{
    /// <summary>
    /// 定义数据分析的扩展类
    /// </summary>
    public static class DataExtension
    {
        /// <summary>
        /// 获取枚举内的自定义描述属性
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            // GetName gives null for a value with no named member, such as a number cast to the
            // enum, so that returns an empty string before GetField runs. A named member without a
            // Description attribute also yields an empty string.
            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            if(name == null)
                return string.Empty;
            FieldInfo field = type.GetField(name);
            DescriptionAttribute attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return attribute == null?string.Empty:attribute.Description;
        }
        /// <summary>
        /// 从城池获取相应的势力
        /// </summary>
        public static Kingdom GetKingdom(this City city)
        {
            return GameData.GetKingdomById(city.KingdomId);
        }
        /// <summary>
        /// 获取当前这个城市的所有武将
        /// </summary>
        public static General[] GetGenerals(this City city)
        {
            // Only employed generals stationed in this city are kept. The leader gets 9999 added
            // to its Score for the sort, so it comes first unless another general's Score beats
            // its own by 9999 or more. The rest follow by Score, highest first.
            return GameData.GetActiveGenerals()
                .Where(p => p.CityId == city.Id && p.Status ==  GeneralStatus.Employed)
                .OrderByDescending(p => p.Score + (p.Id == city.LeaderId?9999:0))
                .ToArray();
        }
        /// <summary>
        /// 获取城市的太守武将
        /// </summary>
        public static General GetLeader(this City city)
        {
            return GameData.GetGeneralById(city.LeaderId);
        }
        /// <summary>
        /// 获取城市相邻关系城市
        /// </summary>
        public static City[] GetConnectedCities(this City city)
        {
            // The result keeps the order of ConnectedCityIds.
            return city.ConnectedCityIds.Select(GameData.GetCityById).ToArray();
        }
        /// <summary>
        /// 获取势力的君主武将
        /// </summary>
        public static General GetKing(this Kingdom kingdom)
        {
            return GameData.GetGeneralById(kingdom.KingGeneralId);
        }
        /// <summary>
        /// 获取势力的所有城池
        /// </summary>
        /// <returns>势力至少拥有一座城池</returns>
        public static City[] GetCities(this Kingdom kingdom)
        {
            return GameData.GetAllCities().Where(p => p.KingdomId == kingdom.Id).ToArray();
        }
        /// <summary>
        /// 获取势力的所有武将
        /// </summary>
        public static General[] GetGenerals(this Kingdom kingdom)
        {
            // GetCities runs once here. The Select is enumerated again for each Contains check
            // against that same array, so a general counts when it is employed and its city
            // belongs to the kingdom.
            var cityIds = GetCities(kingdom).Select(c => c.Id);
            return GameData.GetActiveGenerals().Where(p => cityIds.Contains(p.CityId) && p.Status == GeneralStatus.Employed).ToArray();
        }
        /// <summary>
        /// 检查该城市是否属于当前这个势力
        /// </summary>
        public static bool HasCity(this Kingdom kingdom, City city)
        {
            // Compares ids only, so it agrees with GetCities for the same data.
            return city.KingdomId == kingdom.Id;
        }
        /// <summary>
        /// 获取势力主城
        /// </summary>
        public static City GetMainCity(this Kingdom kingdom)
        {
            // The main city is wherever the king general is stationed now, so it moves when the
            // king moves.
            return kingdom.GetKing().GetCity();
        }
        /// <summary>
        /// 获取武将所在的城市
        /// </summary>
        public static City GetCity(this General general)
        {
            return GameData.GetCityById(general.CityId);
        }
        /// <summary>
        /// 获取武将所届势力
        /// </summary>
        public static Kingdom GetKingdom(this General general)
        {
            City city = general.GetCity();
            // A general whose city id matches no city gets null rather than a kingdom.
            return city != null?city.GetKingdom():null;
        }
        /// <summary>
        /// 获取武将当前武器
        /// </summary>
        public static Equipment GetWeapon(this General general)
        {
            return GameData.GetEquipmentById(general.WeaponId);
        }
        /// <summary>
        /// 获取武将当前盔甲
        /// </summary>
        public static Equipment GetArmor(this General general)
        {
            return GameData.GetEquipmentById(general.ArmorId);
        }
    }
}
