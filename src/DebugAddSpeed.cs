/*
 * Debug toggle for simulation speed that does nothing while time is resting. A custom speed of 100
 * is switched back to normal. Any other speed is raised to a custom 100, and a handler is queued
 * to restore normal speed when the rest period ends.
 */
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using static FrameworkNs.Framework;

public class DebugAddSpeed : GameEvent
{
    public override void Invoke()
    {
        var speed = Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SimulationSpeed;
        if (Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.IsRest)
        {
            return;
        }
        if (speed.Type == SimulationSpeedType.Custom && Mathf.Approximately(speed.CustomSpeed, 100))
        {
            Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
        }
        else
        {
            Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SetSimulationSpeed(new SimulationSpeed(100));
            Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.OnEndRest += OnEndRest;
        }
    }

    private void OnEndRest(int day)
    {
        // Removes itself first, so the restore runs once per subscription.
        Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.OnEndRest -= OnEndRest;
        Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
    }
}
