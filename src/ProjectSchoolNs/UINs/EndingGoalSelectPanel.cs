/*
 * A panel for choosing an ending goal, where each block is bound to the goal at the same index.
 * Turning a toggle on traces that goal (unless the global flag is set), closes the panel with
 * PopState, and reports the index through onSelectGoal.
 */
using FrameworkNs;
using UnityEngine;
using ProjectSchoolNs;
using ProjectSchoolNs.EndingNS;

namespace ProjectSchoolNs.UINs
{
    public class EndingGoalSelectPanel : UIPanelBase
    {
        public EndingGoalSelectBlock[] goalBlocks;
        public event System.Action<int> onSelectGoal;

        void Awake()
        {
            for (int i = 0; i < goalBlocks.Length; i++)
            {
                var goal = Module<EndingModule>.Instance.goals[i];
                goalBlocks[i].SetData(goal);
                // The copy gives each lambda its own index; the loop variable is shared across
                // iterations.
                int curIndex = i;
                goalBlocks[i].toggle.onValueChanged.AddListener(on =>
                {
                    if (on)
                    {
                        // The global flag defaults to false. When it is true, tracing is skipped,
                        // but the panel still closes and the event still fires.
                        if (!Module<GlobalVariableModule>.Instance.SVC.GetValue("教学是否开启", false))
                        {
                            Module<EndingModule>.Instance.Trace(goal);
                        }
                        PopState();
                        onSelectGoal?.Invoke(curIndex);
                    }
                });
            }
        }

        public override bool BigBack()
        {
            return false;
        }
    }
}
