/*
 * Gives mods two interface calls: a short tip from a string, and a message box built from a title
 * and content.
 */
namespace ProjectSchoolModNs.Publish
{
    /// <summary>
    /// 界面：提示和消息框
    /// </summary>
    public interface M_IUIContext
    {
        void ShowTips(string message);

        void ShowMessageBox(M_MessageBoxConfig messageBoxConfig);
    }

    /// <summary>
    /// 消息框的内容
    /// </summary>
    public class M_MessageBoxConfig
    {
        public string Title;
        public string Content;
    }
}
