/*
 * Stores a speed multiplier on the mission's DispatchTask and describes it as slowing or speeding;
 * DispatchProgress reads that value when it computes a step's Duration.
 */
using static FrameworkNs.Framework;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    class SetDispatchSpeed : MissionActionNode, I_EffectNode
    {
        public float speed = 1;
        public string GetText()
        {
            // A speed of exactly 1 is described as slowing.
            return I18nMgr.GetText("派遣队速度", null) + (speed <= 1 ? I18nMgr.GetText("减慢", null) : I18nMgr.GetText("加快", null));
        }

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            (CurrentMission.porperty.GetPorpertyValue("DispatchTask") as DispatchTask).speed = speed;
        }
    }
}
