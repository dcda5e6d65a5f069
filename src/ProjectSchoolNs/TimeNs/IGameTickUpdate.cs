/*
 * Receiver for per-tick game updates.
 */
namespace ProjectSchoolNs.TimeNs
{
    public interface IGameTickUpdate
    {
        void OnTickUpdate(GameUpdateArgs args);
    }
}
