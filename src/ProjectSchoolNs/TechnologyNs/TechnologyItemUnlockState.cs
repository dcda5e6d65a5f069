/*
 * Unlock states; FrontLock is 0 and Unlocked is 3.
 */
namespace ProjectSchoolNs.TechnologyNs
{
    public enum TechnologyItemUnlockState
    {
        FrontLock,
        StageLock,
        NotPurchased,
        Unlocked,
    }
}
