/*
 * Builds one equipment entry from a row of text fields and exposes its values as read-only
 * properties. The constructor parses the id from field 0, then Populate parses the remaining
 * fields, taking field 10 as the description only when the row has one. The player price is scaled
 * by difficulty and clamped on read, while the AI price is returned as stored.
 */
using System;
using Game.Logic;
using UnityEngine;

namespace Game.Data
{
    /// <summary>装备</summary>
    [Serializable]
    public class Equipment : Element
    {
        public Equipment(string[] data)
        {
            Id = short.Parse(data[0]);
            Populate(data);
        }

        /// <summary>
        /// Needs at least ten fields, or indexing throws, and a non-numeric number field makes
        /// int.Parse throw. Id is left alone here, so this can refill an existing object.
        /// </summary>
        public void Populate(string[] data)
        {
            Name = data[1];
            playerPrice = int.Parse(data[2]);  //购买价格；
            aIPrice = int.Parse(data[3]);
            property = int.Parse(data[4]);  //属性
            weight = int.Parse(data[5]);
            type = (EquipmentType) (byte) int.Parse(data[6]);  // 兵器或者防具
            gainMethod = (EquipmentGainMethod) int.Parse(data[7]);   //购买，赠送，或者失败和奇遇获得；
            feature = data[8]; //装备特性
            extraProperties = data[9]; // 其他属性
            comments = data.Length > 10 ? data[10] : string.Empty;      //描述
        }

        private int playerPrice;        
        public int PlayerPrice
        {
            // On harder difficulty the price becomes playerPrice * (RateSmallToBig - 1) / 2 with
            // integer division, e.g. 100 with a rate of 5 gives 200; in every case the result is
            // held between 1 and EQUIPMENT_MAX_PRICE.
            get => GameMath.Clamp(GameDifficulty.HigherThanMarshal ? playerPrice * (GameDifficulty.RateSmallToBig - 1) / 2 : playerPrice,1,GameParams.EQUIPMENT_MAX_PRICE);
        }

        /// <summary>装备属性</summary>
        public int Property
        {
            get => property;
        }

        /// <summary>装备重量</summary>
        public int Weight
        {
            get => weight;
        }

        /// <summary>装备类型</summary>
        public EquipmentType Type
        {
            get => type;
        }

        /// <summary>装备获得途径</summary>
        public EquipmentGainMethod GainMethod
        {
            get => gainMethod;
        }

        /// <summary>装备特性</summary>
        public string Feature
        {
            get => feature;
        }

        /// <summary>装备的其它属性</summary>
        public string ExtraProperties
        {
            get => extraProperties;
        }

        /// <summary>装备描述</summary>
        public string Comments
        {
            get => comments;
        }
        
        
        private int aIPrice;
        public int AIPrice
        {
            get => aIPrice;
        }

        private int property;
        private int weight;
        /// <summary>
        /// These fields are marked NonSerialized, so after loading they hold default values unless
        /// Populate runs again.
        /// </summary>
        [NonSerialized]
        private EquipmentType type;
        [NonSerialized]
        private EquipmentGainMethod gainMethod;
        [NonSerialized]
        private string feature;
        [NonSerialized]
        private string extraProperties;
        [NonSerialized]
        private string comments;

        private short cityId;

        public short CityId
        {
            get => cityId;
            set => cityId = value;
        }
        public bool isArmor
        {
            get=>type == EquipmentType.Armor;
        }
    }
}
