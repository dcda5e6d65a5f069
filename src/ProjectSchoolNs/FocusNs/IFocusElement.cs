namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 能获得焦点（手柄/键盘导航）的界面元素
    /// </summary>
    public interface IFocusElement
    {
    }
}
