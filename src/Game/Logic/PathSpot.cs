namespace Game.Logic
{
    /// <summary>
    /// 行军路径过程
    /// </summary>
    public class PathSpot
    {
        /// <summary>
        /// One step of a march path; following ParentPathSpot links back from the goal rebuilds the
        /// route to the start.
        /// </summary>
        public PathSpot(){}
        
        /// <summary>
        /// 路径过程中的点
        /// </summary>
        public Game.Data.Point SpotPoint{ get; set; }
        
        /// <summary>
        /// 父节点
        /// </summary>
        public PathSpot ParentPathSpot{ get; set; }
        
        /// <summary>
        /// 移动开销
        /// </summary>
        public int Cost{ get; set; }
    }
}
