using Game.Logic;

namespace Game
{
    public static class GameDifficulty
    {
        private static Difficulty _current = Difficulty.General;

        public static Difficulty Current
        {
            get
            {
                return _current;
            }

            set
            {
                // None is ignored, so the current difficulty always keeps a real level.
                if (value != Difficulty.None)
                {
                    _current = value;
                }
            }
        }

        public static bool LowerThanGeneral
        {
            get
            {
                return Current < Difficulty.General;
            }
        }

        public static bool LowerThanMarshal
        {
            get
            {
                return Current < Difficulty.Marshal;
            }
        }

        public static bool LowerThanKing
        {
            get
            {
                return Current < Difficulty.King;
            }
        }

        public static bool HigherThanPawn
        {
            get
            {
                return Current > Difficulty.Pawn;
            }
        }

        public static bool HigherThanGeneral
        {
            get
            {
                return Current > Difficulty.General;
            }
        }

        public static bool HigherThanMarshal
        {
            get
            {
                return Current > Difficulty.Marshal;
            }
        }

        /// <summary>
        /// 从新手到国军1-5
        /// </summary>
        public static int RateSmallToBig
        {
            get
            {
                return (int)Current;
            }
        }

        public static int RateBigToSmall
        {
            get
            {
                // Inverts the 1..5 rate; e.g. level 1 gives 5 and level 5 gives 1.
                return 5 - (int)Current + 1;
            }
        }

        public static int CustomGeneralPropertyLimit
        {
            get
            {
                // The limit is 99 at rates up to 2 and 93 from rate 3 up; e.g. rate 4 gives 100 -
                // 1*6 - 1 = 93.
                return 100 - GameMath.Clamp(RateSmallToBig - 2, 0, 1) * 6 - 1;
            }
        }
    }
}
