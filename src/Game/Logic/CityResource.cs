/*
 * Holds a city's gold, food and treasure counts as a Resource, with element-wise addition, scaling
 * by a rate, an emptiness test and a text summary. Each operator builds a new object and leaves
 * its operands unchanged.
 */
using System;
using System.Collections.Generic;
using Game;

namespace Game.Logic
{
    public class CityResource : Resource
    {
        public CityResource() { Treasure = Food = Gold = 0; }

        public int Gold { get; set; }

        public int Food { get; set; }

        public int Treasure { get; set; }

        public override string ToString()
        {
            var parts = new List<string>();
            // Only positive amounts are listed, joined by commas, so zero and negative amounts are
            // left out.
            if (Food > 0) parts.Add(String.Format("{0}石米", Food));
            if (Gold > 0) parts.Add(String.Format("{0}两金", Gold));
            if (Treasure > 0) parts.Add(String.Format("{0}个宝", Treasure));
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// Tests the sum, so amounts that cancel also count as nothing; e.g. Gold 5 and Food -5
        /// give true.
        /// </summary>
        public bool IsNothing() { return Gold + Food + Treasure == 0; }


        public static CityResource operator +(CityResource lsrc, CityResource rsrc)
        {
            return new CityResource()
            {
                Gold = lsrc.Gold + rsrc.Gold,
                Food = lsrc.Food + rsrc.Food,
                Treasure = lsrc.Treasure + rsrc.Treasure,
            };
        }

        /// <summary>
        /// Each amount is truncated toward zero after scaling; e.g. Gold 15 at rate 0.5 gives 7.
        /// </summary>
        public static CityResource operator *(CityResource lsrc, float rate)
        {
            return new CityResource()
            {
                Gold = (int)(lsrc.Gold * rate),
                Food = (int)(lsrc.Food * rate),
                Treasure = (int)(lsrc.Treasure * rate),
            };
        }
    }
}
