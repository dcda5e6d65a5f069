/*
 * Inspector title attribute carrying a title, an optional subtitle, an alignment, boldness and an
 * underline flag; the ConditionalAttribute means its uses are kept in metadata only when
 * UNITY_EDITOR is defined.
 */
using System;
using System.Diagnostics;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs
{
    /// <summary> 带有可选标签的编辑器标题属性。 </summary>
    /// <remarks>可以在任何属性上使用，但对于嵌套为列表元素的对象将不显示。</remarks>
    [ConditionalAttribute("UNITY_EDITOR")]
    [DontApplyToListElements]
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = true)]
    public class MultiLineTitleAttribute : Attribute
    {
        public string Title;
        public string Subtitle;
        public bool Bold;
        /// <summary> 如果未设置，则隐藏下方的灰色水平线。 </summary>
        public bool HorizontalLine;

        public TitleAlignments TitleAlignment = TitleAlignments.Left;

        public MultiLineTitleAttribute(string title, string subtitle = null, TitleAlignments titleAlignment = TitleAlignments.Left, bool horizontalLine = true, bool bold = true)
        {
            // A null title is stored as the literal text "null", so Title is never null after
            // construction.
            Title = title ?? "null";
            Subtitle = subtitle;
            Bold = bold;
            TitleAlignment = titleAlignment;
            HorizontalLine = horizontalLine;
        }
    }
}
