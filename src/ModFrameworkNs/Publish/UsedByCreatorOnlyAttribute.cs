using System;

namespace ModFrameworkNs.Publish
{
    /// <summary>
    /// 标记只在编辑器（资产创建器）里使用、运行时不读的字段
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UsedByCreatorOnlyAttribute : Attribute
    {
    }
}
