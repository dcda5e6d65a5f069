/*
 * Receiver for per-second game updates.
 */
namespace ProjectSchoolNs.TimeNs
{
    public interface IGameSecondUpdate
    {
        void OnSecondUpdate(GameUpdateArgs args);
    }
}
