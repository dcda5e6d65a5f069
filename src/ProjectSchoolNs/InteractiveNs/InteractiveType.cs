/*
 * Interactable kinds, numbered 0 to 3.
 */
namespace ProjectSchoolNs.InteractiveNs
{
    public enum InteractiveType
    {
        Facility,
        Furniture,
        InteractiveSlot,
        Character,
    }
}
