namespace ProjectSchoolNs.UINs.TableBoxNs
{
    /// <summary>
    /// 表格顶部的标题栏部件（样式、筛选器）
    /// </summary>
    public interface ITableBoxTitleWidget
    {
    }
}
