/*
 * Receiver for per-minute game updates.
 */
namespace ProjectSchoolNs.TimeNs
{
    public interface IGameMinuteUpdate
    {
        void OnMinuteUpdate(GameUpdateArgs args);
    }
}
