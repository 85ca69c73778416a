using System;

namespace Game.Data
{
    /// <summary>
    /// 数据元素：城池、势力、武将、装备、技能、指令和剧本共有的编号与名称。
    /// Elements are compared by reference: == is not overloaded.
    /// </summary>
    [Serializable]
    public abstract class Element
    {
        /// <summary>
        /// 编号
        /// </summary>
        public short Id { get; protected set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
}
