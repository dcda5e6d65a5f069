/*
 * Reads the in-game clock as ticks and calendar fields, reports rest or pause, sets the simulation
 * speed, and raises events on each game tick, second, minute and hour.
 */
using System;

namespace ProjectSchoolModNs.Publish
{
    /// <summary>
    /// 游戏时间：当前日期时间、暂停状态、设置速度和按刻/秒/分/时的回调
    /// </summary>
    public interface M_ITimeContext
    {
        long Ticks { get; }
        int Year { get; }
        int Month { get; }
        int Day { get; }
        int Hour { get; }
        int Minute { get; }
        int Second { get; }
        bool IsRestOrPause { get; }

        void SetSimulationSpeed(M_SimulationSpeed simulationSpeed);

        event Action OnGameTicksUpdate;
        event Action OnSecondUpdate;
        event Action OnMinuteUpdate;
        event Action OnHourUpdate;
    }

    /// <summary>
    /// 模拟速度：类型和自定义倍速
    /// </summary>
    [Serializable]
    public struct M_SimulationSpeed
    {
        /// <summary>
        /// The speed type and the custom multiplier travel together in one value.
        /// </summary>
        public ProjectSchoolNs.TimeNs.SimulationSpeedType Type;
        public float CustomSpeed;
    }
}
