/*
 * Three states an edit widget's configuration can report, one of them an error.
 */
namespace ProjectSchoolNs.UINs.DataEditNs.WidgetNs
{
    public enum ConfigState
    {
        Normal,     // 普通
        Optional,   // 可变
        Error,      // 不变但非法
    }
}
