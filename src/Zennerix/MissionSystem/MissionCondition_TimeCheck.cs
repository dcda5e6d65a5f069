/*
 * Checks whether the game's simulation speed matches the speed named by type, such as paused, 1x,
 * 2x or 4x. It checks once on start and again on each speed-change event from the time module.
 * Every check recomputes a 0-or-1 value from scratch, so the value falls back to 0 when the speed
 * moves away.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.TimeNs;
using System;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_TimeCheck : ConditionNode
    {
        public enum TimeCheckEnum
        {
            Stop, s1x, s2x, s4x, NoStop, slowDown
        }
        public TimeCheckEnum type;
        protected override string OnGetMissionText()
        {
            switch(type)
            {
                case TimeCheckEnum.Stop:
                    return FrameworkNs.Framework.I18nMgr.GetText("暂停时间流逝");
                case TimeCheckEnum.s1x:
                    return FrameworkNs.Framework.I18nMgr.GetText("将时间设置为1倍速");
                case TimeCheckEnum.s2x:
                    return FrameworkNs.Framework.I18nMgr.GetText("将时间设置为2倍速");
                case TimeCheckEnum.s4x:
                    return FrameworkNs.Framework.I18nMgr.GetText("将时间设置为4倍速");
                case TimeCheckEnum.NoStop:
                    return FrameworkNs.Framework.I18nMgr.GetText("让时间开始流逝");
                default:
                    return "";
            }
        }

        protected override void OnTrace()
        {
            CommonUIToolKit.AddPromptBox("时间控制面板");
        }

        protected override void OnStart()
        {
            base.OnStart();
            Module<TimeModule>.Instance.OnSimulationSpeedChanged += OnSimulationSpeedChanged;
            // Checking right after subscribing covers a speed that was already set before the node
            // started.
            CheckCondition();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            Module<TimeModule>.Instance.OnSimulationSpeedChanged -= OnSimulationSpeedChanged;
        }

        private void OnSimulationSpeedChanged(SimulationSpeed simulationSpeed)
        {
            CheckCondition();
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            var SimulationSpeed = Module<TimeModule>.Instance.SimulationSpeed;
            // The value starts at 0 and is raised to 1 only after the switch. Any mismatch, and
            // any unlisted type, simply returns with the value left at 0.
            CurrentValue = 0;
            switch(type)
            {
                case TimeCheckEnum.Stop:
                    // For example, type Stop with speed Normal returns here and leaves 0, while
                    // NoSpeed falls through and sets 1.
                    if(SimulationSpeed.Type != SimulationSpeedType.NoSpeed)
                        return;
                    break;
                case TimeCheckEnum.s1x:
                    if(SimulationSpeed.Type != SimulationSpeedType.Normal)
                        return;
                    break;
                case TimeCheckEnum.s2x:
                    if(SimulationSpeed.Type != SimulationSpeedType.Double)
                        return;
                    break;
                case TimeCheckEnum.s4x:
                    if(SimulationSpeed.Type != SimulationSpeedType.Quadruple)
                        return;
                    break;
                case TimeCheckEnum.slowDown:
                    if(SimulationSpeed.Type != SimulationSpeedType.SlowDown)
                        return;
                    break;
                case TimeCheckEnum.NoStop:
                    // This is the one inverted test: any speed type except NoSpeed passes, so
                    // Double or SlowDown both give 1.
                    if(SimulationSpeed.Type == SimulationSpeedType.NoSpeed)
                        return;
                    break;
                default:
                    return;
            }
            CurrentValue = 1;
        }
    }
}
