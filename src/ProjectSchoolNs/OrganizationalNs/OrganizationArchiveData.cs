/*
 * Archive record of unlocked organizations, stored under its archive identity.
 * UnlockOrganizationIds holds the id list, and the guid array remains as an obsolete field. Both
 * default to empty arrays.
 */
using System;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    [ArchiveDataIdentity("Organization.OrganizationData")]
    [Serializable]
    public class OrganizationArchiveData : ArchiveData
    {
        [Obsolete("use UnlockOrganizationIds")]
        public string[] UnlockOrganizationGuids = { };
        public long[] UnlockOrganizationIds = { };
    }
}
