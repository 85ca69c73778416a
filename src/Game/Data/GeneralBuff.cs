/*
 * Holds a general's stat bonuses from a single source, and can be serialized. Reset clears all
 * seven bonus values but keeps the general, source, type and Keep flag, so the same object can be
 * refilled.
 */
using System;

namespace Game.Data
{
    [Serializable]
    public class GeneralBuff
    {
        /// <summary>
        /// Only the constructor sets the four identity values, because their setters are private.
        /// Keep starts false, and the bonus values start at 0.
        /// </summary>
        public GeneralBuff(short generalId, BuffSource source, short sourceId, BuffType type)
        {
            GeneralId = generalId;
            Source = source;
            SourceId = sourceId;
            Type = type;
            Keep = false;
        }
        //数值为多XX点
        public int Activity { get; set; }
        public int Level { get; set; }
        public int Force { get; set; }
        public int Intelligence { get; set; }
        public int Stamina { get; set; }
        public int Morality { get; set; }
        public int Loyal { get; set; }
        public short GeneralId { get; private set; }
        public BuffSource Source { get; private set; }
        public short SourceId { get; private set; }
        public BuffType Type { get; private set; }
        /// <summary>
        /// Reset does not change Keep, so a kept buff stays kept after its bonuses are cleared.
        /// </summary>
        public bool Keep { get; set; }
        public void Reset()
        {
            Activity = 0;
            Level = 0;
            Force = 0;
            Intelligence = 0;
            Stamina = 0;
            Morality = 0;
            Loyal = 0;
        }
    }
}
