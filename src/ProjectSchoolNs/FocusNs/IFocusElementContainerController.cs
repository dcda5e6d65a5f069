/*
 * Focus container controller: reports interactable elements and moves focus to first, last,
 * previous, next or a target, each returning a bool.
 */
namespace ProjectSchoolNs.FocusNs
{
    public interface IFocusElementContainerController
    {
        bool HasInteractableElement { get; }
        bool FocusFirst();
        bool FocusLast();
        bool SelectPrevious();
        bool SelectNext();
        bool FocusTarget(FocusElement focusElement);
    }
}
