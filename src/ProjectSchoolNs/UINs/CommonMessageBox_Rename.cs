namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 带输入框的重命名消息框：其预制体以本类名为模板名，输入内容由 GetInputFieldText 读取。
    /// </summary>
    public class CommonMessageBox_Rename : CommonMessageBox
    {
    }
}
