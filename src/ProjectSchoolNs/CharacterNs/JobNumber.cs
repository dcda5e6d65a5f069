/*
 * Job slot numbers Main, Club and Dorm; the obsolete names are aliases with the same values, 0 to
 * 2.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    public enum JobNumber
    {
        Main,
        Club,
        Dorm,
        [Obsolete]
        MainOrganization = JobNumber.Main,
        [Obsolete]
        SubOrganization1 = JobNumber.Club,
        [Obsolete]
        SubOrganization2 = JobNumber.Dorm
    }
}
