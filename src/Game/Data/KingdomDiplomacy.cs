/*
 * Holds one diplomatic relation toward another kingdom: the target kingdom id, the relation type
 * and two month counts. Each is a plain get/set property over its own backing field, and the class
 * is marked [Serializable] so the runtime serializers that honour that attribute can write it.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class KingdomDiplomacy
    {
        private short tagertKingdomId;
        public short TagertKingdomId
        {
            get { return tagertKingdomId; }
            set { tagertKingdomId = value; }
        }

        private KingdomDiplomacyType type;
        public KingdomDiplomacyType Type
        {
            get { return type; }
            set { type = value; }
        }

        private int signMonths;
        public int SignMonths
        {
            get { return signMonths; }
            set { signMonths = value; }
        }

        /// <summary>
        /// The setter does no range check, so any int, including a negative one, is stored as
        /// given.
        /// </summary>
        private int leftMonths;
        public int LeftMonths
        {
            get { return leftMonths; }
            set { leftMonths = value; }
        }
    }
}
