/*
 * Hosts the goal blocks and binds each one to the EndingModule goal at the same index. Their trace
 * toggles share one group that allows switching off, so at most one goal is traced and none is
 * allowed. FinishStage and StartNewStage find the stage block bound to a runtime stage and start
 * its animation.
 */
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.EndingNS;

namespace ProjectSchoolNs.UINs
{
    public class EndingGoalPage : MonoBehaviour
    {
        public EndingGoalBlock[] goalBlocks;

        void Awake()
        {
            ToggleGroup group = gameObject.AddComponent<ToggleGroup>();
            group.allowSwitchOff = true;
            // EndingModule.goals needs at least as many entries as goalBlocks, or indexing fails.
            for (int i = 0; i < goalBlocks.Length; i++)
            {
                goalBlocks[i].SetData(Module<EndingModule>.Instance.goals[i]);
                goalBlocks[i].traceToggle.group = group;
            }
        }

        public void FinishStage(EndingStageRuntime stage, System.Action onFinishAnimationEnd)
        {
            foreach (var goalBlock in goalBlocks)
            {
                foreach (var block in goalBlock.stageBlocks)
                {
                    if (block.stage == stage)
                    {
                        // The handler joins the block's one-shot event, which fires at the end of
                        // the animation or when the block is disabled. If no block matches the
                        // stage, the callback never runs.
                        block.onFinishAnimationEnd += onFinishAnimationEnd;
                        block.tweenRoot.SetActive(true);
                        Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Knobs/ShengliCompleted");
                        // Jumps the task container tween to its end and plays it backward.
                        block.taskContainerTween.normalizedTime = 1;
                        block.taskContainerTween.SetBackDirectionAndEnabled();
                        return;
                    }
                }
            }
        }

        public void StartNewStage(EndingStageRuntime stage)
        {
            foreach (var goalBlock in goalBlocks)
            {
                foreach (var block in goalBlock.stageBlocks)
                {
                    if (block.stage == stage)
                    {
                        block.tweenRootShow.SetActive(true);
                        return;
                    }
                }
            }
        }
    }
}
