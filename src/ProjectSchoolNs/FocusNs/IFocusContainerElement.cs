namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 焦点容器层级中的一环；元素向上查找最近的它来确定所属容器
    /// </summary>
    public interface IFocusContainerElement
    {
    }
}
