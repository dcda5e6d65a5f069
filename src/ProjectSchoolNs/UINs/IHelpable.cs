namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 有帮助说明的页面：帮助按钮按 AllowHelp 显示，点击时调用 Help
    /// </summary>
    public interface IHelpable
    {
        bool AllowHelp { get; }

        void Help();
    }
}
