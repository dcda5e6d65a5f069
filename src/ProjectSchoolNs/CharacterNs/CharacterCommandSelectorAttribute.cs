/*
 * Marker attribute for tagging fields that select a character command.
 */
namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterCommandSelectorAttribute : System.Attribute { }
}
