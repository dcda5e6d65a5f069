/*
 * Sub-module that is given the character entity when that character's attendance logs in or out.
 */
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.CharacterNs
{
    public interface IAttendanceCharacterSubModule
    {
        void OnAttendanceLogin(CharacterEntity characterEntity);
        void OnAttendanceLogout(CharacterEntity characterEntity);
    }
}
