/*
 * Defines simulation speed choices and the delegate signatures that time code uses for rest days,
 * value changes, time point triggers, plain tasks and speed changes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs.TimeNs
{
    public enum SimulationSpeedType
    {
        NoSpeed, // 0
        Normal, // 1
        Double, // 2
        Quadruple, //3
        Custom, //4
        SlowDown //5
    }

    public delegate void RestEvent(int day);

    public delegate void TimeEvent(int pre, int cur);

    public delegate void TimePointTriggerEvent(GameDayTimePoint gameDayTimePoint);

    public delegate void TaskEvent();

    public delegate void SimulationSpeedEvent(SimulationSpeed simulationSpeed);
}
