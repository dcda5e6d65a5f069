namespace ProjectSchoolNs
{
    /// <summary>
    /// 能按搜索框的文字筛选内容的页面或列表
    /// </summary>
    public interface ISearchable
    {
        /// <summary>
        /// 当前是否接受搜索，默认接受
        /// </summary>
        bool AllowSearch => true;

        void SetSearchString(string searchString, bool notifyUpdate);
    }
}
