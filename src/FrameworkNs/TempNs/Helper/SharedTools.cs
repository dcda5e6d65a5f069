using ProjectSchoolNs.TimeNs;

namespace FrameworkNs.TempNs.Helper
{
    public static class SharedTools
    {
        /// <summary>
        /// The game seconds of the day passed since last, and moves last to now.
        /// </summary>
        public static float Delta(ref float last)
        {
            float now = TimeModule.Instance.DayTime;
            float delta = now - last;
            last = now;
            return delta < 0f ? 0f : delta;
        }
    }
}
