/*
 * Callback signature pairing an interactor with an interactable.
 */
namespace ProjectSchoolNs.InteractiveNs
{
    public delegate void InteractiveEvent(IInteractor interactor,IInteractable interactable);
}
