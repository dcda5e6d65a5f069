/*
 * Receiver for hourly game updates.
 */
namespace ProjectSchoolNs.TimeNs
{
    public interface IGameHourUpdate
    {
        void OnHourUpdate(GameUpdateArgs args);
    }
}
