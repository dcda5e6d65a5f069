/*
 * Keeps running totals of elapsed game ticks and game minutes; CopyFrom overwrites both totals
 * from another buffer.
 */
using System;

namespace ProjectSchoolNs.TimeNs
{
    [Serializable]
    public class SimulationTimeDataBuffer
    {
        public long TotalGameTick;
        public long TotalMinutes;
        
        public void CopyFrom(SimulationTimeDataBuffer simulationTimeDataBuffer)
        {
            TotalGameTick = simulationTimeDataBuffer.TotalGameTick;
            TotalMinutes = simulationTimeDataBuffer.TotalMinutes;
        }
    }
}
