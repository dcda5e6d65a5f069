using System;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 编辑器中把布尔字段显示为开关按钮；运行时不读
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BoolButtonAttribute : Attribute
    {
    }
}
