/*
 * Builds a scenario from a row of string fields in fixed order: id, short name, long name, start
 * year and availability flag. short.Parse and bool.Parse throw on malformed fields.
 */
namespace Game.Data
{
    /// <summary>
    /// 游戏场景
    /// </summary>
    public class GameScenario : Element
    {
        public GameScenario(string[] data)
        {
            Id = short.Parse(data[0]);
            Name = data[1];
            LongName = data[2];
            StartYear = short.Parse(data[3]);
            Available = bool.Parse(data[4]);
        }
        public string LongName { get; set; }
        /// <summary>
        /// 开始年
        /// </summary>
        public short StartYear { get; set; }
        /// <summary>
        /// 是否可用
        /// </summary>
        public bool Available { get; set; }
    }
}
