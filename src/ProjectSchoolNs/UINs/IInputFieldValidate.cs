/*
 * Validates text input from the current text, a character index and the character being added.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IInputFieldValidate
    {
        public bool IsValidate(string text, int charindex, char addedchar);
    }
}
