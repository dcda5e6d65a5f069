/*
 * Callback signature taking a day number.
 */
namespace ProjectSchoolNs.TimeNs
{

    public delegate void GameDayEvent(int day);
}
