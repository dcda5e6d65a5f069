/*
 * Custom attribute carrying a name, a comment kind and comment text. All three are set once in the
 * constructor and are read-only afterward. It can be placed on classes, structs, enums and fields.
 */
using System;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 类型的说明（编辑器与表格用）：名字、说明的种类与内容
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Field)]
    public class DescriptionAttribute : Attribute
    {
        /// <summary>
        /// 说明内容的种类
        /// </summary>
        public enum stringComment
        {
            示例,
        }

        public string Name { get; }
        public stringComment CommentType { get; }
        public string Comment { get; }

        public DescriptionAttribute(string name, stringComment commentType, string comment)
        {
            Name = name;
            CommentType = commentType;
            Comment = comment;
        }
    }
}
