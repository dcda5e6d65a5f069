/*
 * Mission condition that completes once the map selection satisfies the configured selection
 * condition, checking the selection present at start and every later selection change until OnEnd.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class MissionCondition_Select : ConditionNode
    {
        public ConditionSelecter condition;


        protected override string OnGetMissionText()
        {
            return null;
        }
        protected override void OnStart()
        {
            base.OnStart();
            Module<MapModule>.Instance.MapSelecterSubModule.onSelectTarget += CheckSelectTarget;

            CheckSelectTarget(Module<MapModule>.Instance.MapSelecterSubModule.selectTarget);
        }
        protected override void OnEnd()
        {
            base.OnEnd();
            Module<MapModule>.Instance.MapSelecterSubModule.onSelectTarget -= CheckSelectTarget;

        }


        void CheckSelectTarget(I_Selecteable selectable)
        {
            // With no Condition set, the null-conditional makes the comparison false and nothing
            // happens; only Item1 of the result decides completion.
            if (condition.Condition?.CheckCondition(selectable).Item1 == true)
            {
                CurrentValue = TargetValue;

                CheckIsCompleted();
            }
        }
    }
}
