/*
 * Map event keys for facility detail, operation progress and problem changes.
 */
namespace ProjectSchoolNs.EventNs
{
    public enum MapLogicEvent
    {
        OnFacilityDetailChanged,
        OnFacilityOperationProgressChanged,
        OnFacilityProblemChanged,
    }
}
