/*
 * Decides whether one map tile satisfies one tile's placement condition, and is the filter
 * PlaceFinder falls back to when no filter is passed.
 */
namespace PlaceFinderTools
{
    /// <summary>
    /// 仅根据地板-墙体-窗户状态判断是否满足条件
    /// </summary>
    public class DefaultFloorConditionFilter : IPlaceFinderFilter
    {
        /// <summary>
        /// 是否满足条件
        /// </summary>
        /// <returns>满足条件返回<c>true</c>，否则返回<c>false</c>。</returns>
        /// <param name="mapCell">一个格子</param>
        /// <param name="conditionCell">一个格子的放置条件</param>
        public bool isMeetCondition(TileInfo mapCell, TileCondition conditionCell)
        {
            // FloorType.none in the condition accepts any floor. Because && short-circuits, the
            // wall and window checks run only after the floor matches.
            return (conditionCell.floorType == FloorType.none || conditionCell.floorType == mapCell.floorType)
                && mapCell.wall.isMeetCondition(conditionCell.wallCondition)
                && mapCell.window.isMeetCondition(conditionCell.windowCondition);
        }
    }
}
