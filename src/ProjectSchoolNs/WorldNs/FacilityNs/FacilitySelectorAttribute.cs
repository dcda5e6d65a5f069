using System;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    /// <summary>
    /// 标记一个保存设施编号的字段，编辑器以设施列表供选择；运行时不读
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class FacilitySelectorAttribute : Attribute
    {
    }
}
