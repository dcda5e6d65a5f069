/*
 * Defines a custom filter that decides whether one map tile satisfies a tile condition.
 */
namespace PlaceFinderTools
{
    /// <summary>
    /// 过滤器
    /// 可以自定义更灵活的过滤规则
    /// </summary>
    public interface IPlaceFinderFilter
    {
        bool isMeetCondition(TileInfo mapCell,TileCondition filterCell);
    }
}
