/*
 * Each implementer defines its own rule for matching the search text.
 */
namespace ProjectSchoolNs
{
    /// <summary>
    /// 能判断自己是否符合搜索文字的条目
    /// </summary>
    public interface ISearchFilterable
    {
        bool IsMatch(string searchString);
    }
}
