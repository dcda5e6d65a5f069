/*
 * Movement quest states, numbered from moving at 0 to characterNotFound at 5.
 */
namespace ProjectSchoolNs
{
    public enum MoveQuestState
    {
        moving,
        rotating,
        succeed,
        failed,
        timeout,
        characterNotFound,
    }
}
