/*
 * Staff kinds numbered implicitly, from security at 0 to Performance at 6.
 */
namespace ProjectSchoolNs.CharacterNs
{
    public enum OtherStaffType
    {
        security,
        chef,
        salesman,
        doctor,
        manager,
        Music,
        Performance,
    }
}
