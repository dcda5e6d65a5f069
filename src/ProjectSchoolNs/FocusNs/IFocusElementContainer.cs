/*
 * Focus element that is also a container, exposing a sub-container and adding or removing
 * elements.
 */
namespace ProjectSchoolNs.FocusNs
{
    public interface IFocusElementContainer : IFocusElement, IFocusContainerElement
    {
        IFocusSubContainer FocusSubContainer { get; }
        void AddElement(FocusElement focusElement);
        void RemoveElement(FocusElement focusElement);
    }
}
