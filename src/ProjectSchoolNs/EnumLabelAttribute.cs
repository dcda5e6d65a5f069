/*
 * Attribute giving an enum or field a display label and a second name, both read-only after
 * construction.
 */
using System;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 枚举值的显示名（编辑器与界面显示用）
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum)]
    public class EnumLabelAttribute : Attribute
    {
        /// <summary>
        /// 显示名
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// 第二个名字（如骨骼名），没有时同显示名
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The one-argument form copies the label into Name, so both read the same text.
        /// </summary>
        public EnumLabelAttribute(string label)
        {
            Label = label;
            Name = label;
        }

        public EnumLabelAttribute(string label, string name)
        {
            Label = label;
            Name = name;
        }
    }
}
