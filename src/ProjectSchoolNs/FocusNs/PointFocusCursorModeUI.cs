namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 点状焦点光标：指针移到焦点元素的中心，焦点改变时在 lerpTime 内平滑移动（不受游戏时间缩放影响）
    /// </summary>
    public class PointFocusCursorModeUI : AreaFocusCursorModeUI
    {
        protected override bool LerpSize => false;
    }
}
