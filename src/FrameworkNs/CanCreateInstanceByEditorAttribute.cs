using System;

namespace FrameworkNs
{
    /// <summary>
    /// 标记可在编辑器中直接新建实例的类型（多态字段的类型下拉列表）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public class CanCreateInstanceByEditorAttribute : Attribute
    {
    }
}
