/*
 * Bundles one update's date, time point and tick count; CopyFrom overwrites all three fields from
 * another instance, so one object can be reused.
 */
using System;

namespace ProjectSchoolNs.TimeNs
{
    [Serializable]
    public class GameUpdateArgs
    {
        public Fenbemex.GameDateTime DateTime;
        public GameTimePoint TimePoint;
        public long GameTick;
        
        public void CopyFrom(GameUpdateArgs gameUpdateArgs)
        {
            DateTime = gameUpdateArgs.DateTime;
            TimePoint = gameUpdateArgs.TimePoint;
            GameTick = gameUpdateArgs.GameTick;
        }
    }
}
