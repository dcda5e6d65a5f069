namespace PlaceFinderTools
{
    /// <summary>
    /// 每个格子的放置条件
    /// </summary>
    public class TileCondition
    {
        /// <summary>
        /// 地板允许的类型
        /// </summary>
        public FloorType floorType;
        /// <summary>
        /// 允许放置的墙体方向
        /// </summary>
        public DirectionCondition wallCondition;
        /// <summary>
        /// 允许放置的窗户类型
        /// </summary>
        public DirectionCondition windowCondition;
    }
}
