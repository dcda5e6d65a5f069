/*
 * A block for one ending goal that binds stage blocks to the goal's runtime stages and shows
 * overall progress. It also owns the trace toggle that tells EndingModule which goal is traced.
 * SetData subscribes Refresh to each stage block's new-stage event. Refresh then restyles the
 * active stage blocks and moves the scrollbar to the current stage one frame later. EndingGoalPage
 * puts every block's trace toggle in one shared ToggleGroup and reads stageBlocks to find a stage.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.EndingNS;

namespace ProjectSchoolNs.UINs
{
    public class EndingGoalBlock : EndingGoalBlockBase
    {
        public TextMeshProUGUI totalProgressText;
        public Toggle traceToggle;

        public Transform stageContainer;
        /// <summary>
        /// Filled at runtime by SetData; EndingGoalPage searches it to find the block bound to a
        /// given stage.
        /// </summary>
        [NonSerialized]
        public EndingStageBlock[] stageBlocks;

        public GameObject finishedGo;
        public ScrollRect scrollRect;

        EndingGoalRuntime runtime;
        EndingGoal goal;

        public override void SetData(EndingGoalRuntime runtime)
        {
            base.SetData(runtime);
            this.runtime = runtime;
            goal = runtime.goal;
            stageBlocks = stageContainer.GetComponentsInChildren<EndingStageBlock>();
            // After reversing, runtime stage 0 binds to the last EndingStageBlock in the
            // hierarchy.
            Array.Reverse(stageBlocks);
            // With 5 stage blocks and 3 runtime stages, blocks 0–2 are initialized and blocks 3–4
            // are hidden.
            int length = Mathf.Min(stageBlocks.Length, runtime.stages.Length);
            for (int i = 0; i < length; i++)
            {
                stageBlocks[i].Init(runtime.stages[i], i);
                stageBlocks[i].onStartNewStage += Refresh;
            }
            for (int i = length; i < stageBlocks.Length; i++)
            {
                stageBlocks[i].gameObject.SetActive(false);
            }
            traceToggle.gameObject.SetActive(!runtime.finished);
            // isOn is assigned before the listener is added, so the initial state does not call
            // Trace or UnTrace.
            traceToggle.isOn = runtime == Module<EndingModule>.Instance.currentTrace;
            traceToggle.onValueChanged.AddListener(on =>
            {
                // Refresh reads traceToggle.isOn, which already holds the new value here.
                Refresh();
                if (on)
                {
                    Module<EndingModule>.Instance.Trace(runtime);
                    Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("开始追踪新目标"));
                    Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Knobs/ShengLiCheckMark");
                }
                else
                {
                    Module<EndingModule>.Instance.UnTrace(runtime);
                }
            });

            Refresh();
        }

        void Refresh()
        {
            if (runtime == null)
            {
                return;
            }
            finishedGo.SetActive(runtime.finished);
            totalProgressText.text = $"{runtime.progress}/{goal.stages.Length}";
            foreach (var stageBlock in stageBlocks)
            {
                if (stageBlock.gameObject.activeSelf)
                {
                    // Passing isInit as true also reapplies task visibility and the faded alpha
                    // for finished stages.
                    stageBlock.Refresh(runtime.progress, traceToggle.isOn,true);
                }
            }
            // The scrollbar is set one frame later, scoped to the current scene. InverseLerp
            // clamps to 0..1: with 5 stages and progress 2 the value is 0.5, and with a single
            // stage the range is empty and gives 0.
            Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
            {
                scrollRect.verticalScrollbar.value = Mathf.InverseLerp(0,runtime.stages.Length-1,runtime.progress);
            }, TimerScope.CurrentScene);
        }

        /// <summary>
        /// Polls the runtime each frame, so the finished marker appears even when no Refresh runs
        /// after the goal completes.
        /// </summary>
        void Update()
        {
            if (runtime?.finished ?? false)
            {
                finishedGo.SetActive(true);
            }
        }
    }
}
