/*
 * Mod asset contract exposing an organization and a facility.
 */
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.OrganizationalNs
{
    public interface IOrganizationCompositionModAsset
    {
        Organization Organization { get; }
        Facility Facility { get; }
    }
}
