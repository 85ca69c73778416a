/*
 * Builds a game order from one row of string fields in fixed order: id, parent id, name, needed
 * commands, step ids parsed by GameData.GetIdsByData, and a major property. short.Parse throws if
 * a numeric field is malformed.
 */
using System;

namespace Game.Data
{
    /// <summary>
    /// 游戏指令
    /// </summary>
    public class GameOrder : Element
    {
        public GameOrder(string[] data)
        {
            Id = short.Parse(data[0]);
            ParentID = short.Parse(data[1]);
            Name = data[2];
            NeedCommand = short.Parse(data[3]);
            CommandSteps = GameData.GetIdsByData(data[4]);
            // A leading "^" is stripped and clears MajorPropertyDesc: "^abc" gives "abc" and
            // false, while "abc" gives "abc" and true.
            if (data[5].StartsWith("^"))
            {
                MajorProperty = data[5].Substring(1);
                MajorPropertyDesc = false;
            }
            else
            {
                MajorPropertyDesc = true;
                MajorProperty = data[5];
            }
        }
        public short ParentID { get; set; }
        public short NeedCommand { get; set; }
        public short[] CommandSteps { get; set; }
        public string MajorProperty { get; set; }
        public bool MajorPropertyDesc { get; set; }
    }
}
