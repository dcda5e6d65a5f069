/*
 * Five facility operation states with the default values 0 to 4.
 */
namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public enum FacilityOperationState
    {
        necessary, 
        betterFor, 
        StaffNeeded,
        ActivityNeeded,
        display,
    }
    
}
