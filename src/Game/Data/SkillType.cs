using System;

namespace Game.Data
{
    /// <summary>
    /// A Flags enum, so the members are powers of two and can be combined; None is 0.
    /// </summary>
    [Flags]
    public enum SkillType
    {
        None=0,
        Main=1,//主建
        Battle=2,//战武器
        Fight=4,//战
        Duel=8,//突
        Seventh=16,//加百列可习得的技能
    }
}
