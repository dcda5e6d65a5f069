/*
 * Turns a named condition group of the current mission on or off and sets whether it shows in the
 * mission window.
 */
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class ModifyConditionGroupNode : MissionActionNode
    {
        public bool setEnable;
        public bool setShowInMissionWindow;
        public string Condition;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // A null group name makes the node do nothing.
            if (Condition == null)
            {
                return;
            }

            if (!CurrentMission.ConditionGroupDic.ContainsKey(Condition))
            {
                Debug.LogError(graph.name + "任务没有condition组" + Condition);
            }

            var condition = CurrentMission.ConditionGroupDic[Condition];
            // The second argument is false while GameLoadingManager reports an archive being
            // processed, and true otherwise.
            condition.SetEnable(setEnable, !FrameworkNs.Singleton<GameLoadingManager>.Instance.IsProcessArchive);
            condition.ShowInMissionWindow = setShowInMissionWindow;
        }
    }

}
