/*
 * Root focus container contract exposing its focus container.
 */
namespace ProjectSchoolNs.FocusNs
{
    /// <summary>
    /// 焦点根节点
    /// </summary>

    public interface IFocusRootContainer : IFocusContainerElement
    {
        IFocusContainer FocusContainer { get; }
    }
}
