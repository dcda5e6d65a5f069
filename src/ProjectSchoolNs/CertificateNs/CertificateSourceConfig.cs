/*
 * Serializable settings that group a source type with an organization id, a job slot name and a
 * set of course ids; the id fields carry selector attributes.
 */
using System;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.CertificateNs
{
    [Serializable]
    public class CertificateSourceConfig
    {
        public CertificateSourceType SourceType;
        [OrganizationSelector]
        public long OrganizationId;

        public string JobSlotName;
        [CourseSelector]
        public long[] CourseIds;
    }
}
