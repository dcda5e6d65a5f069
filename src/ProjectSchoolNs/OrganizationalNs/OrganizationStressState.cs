/*
 * Four organization stress states with Chinese identifiers, numbered 0 to 3.
 */
namespace ProjectSchoolNs.OrganizationalNs
{
    public enum OrganizationStressState
    {
        托管,
        管理正常,
        管理压力超负荷,
        失控,
    }
}
