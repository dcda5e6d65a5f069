namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    /// <summary>
    /// 按钮事件参数
    /// </summary>
    public class ButtonEventArgs : InputActionEventArgs
    {
        /// <summary>
        /// 点击计数，但多次触发时，表示点击的次数，非多次触发时，固定为 1
        /// </summary>
        public int ClickCount;

        /// <summary>
        /// 是否是双击
        /// </summary>
        public bool IsDoubleClick => this.ClickCount == 2;
    }
}
