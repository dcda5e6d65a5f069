/*
 * Labelled certificate source categories with explicit values 0 through 3, which stay fixed no
 * matter how the members are ordered.
 */
using ProjectSchoolNs;
namespace ProjectSchoolNs.CertificateNs
{
    public enum CertificateSourceType
    {
        [EnumLabel("默认类型")]
        Default   = 0,
        [EnumLabel("研究类型")]
        Research  = 1,
        [EnumLabel("教学类型")]
        Teaching  = 2,
        [EnumLabel("职位类型")]
        Job       = 3,
    }
}
