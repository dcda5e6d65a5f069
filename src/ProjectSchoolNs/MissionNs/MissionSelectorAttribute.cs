/*
 * Marker attribute tagging fields, properties and parameters that hold a mission id.
 */
namespace ProjectSchoolNs.MissionNs
{
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field |
    System.AttributeTargets.Parameter
    )]
    public class MissionSelectorAttribute : System.Attribute
    {

    }
}
