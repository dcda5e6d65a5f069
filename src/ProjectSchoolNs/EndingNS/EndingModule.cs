/*
 * Turns the ending config into runtime progress and lets one goal at a time be traced in the
 * mission window. OnLoad builds an EndingGoalRuntime for each enabled goal, and each goal builds
 * its stage runtimes. Each stage wires its tasks so that when all of them finish, the stage fires
 * onFinish and the goal advances if that stage is current. When the map is loaded, advancing goes
 * through a delayed frame call that drives the milestone panel, and the panel's callback picks the
 * next unfinished stage. Saving writes the runtime goals and the traced position; loading copies
 * progress back by position and re-traces the saved goal.
 */
using System;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.LocalizationNs;
using Helpers2;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CodeCommandNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ChallengeNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.EndingNS
{
    [After(typeof(CharacterModule))]
    public class EndingModule : Module<EndingModule>, IArchiveableModule, IUpdatable
    {
        public EndingConfig config { get; private set; }
        public EndingGoalRuntime[] goals { get; private set; }
        public EndingGoalRuntime currentTrace { get; private set; }
        /// <summary>
        /// Raised only through NotifyEndingGlalCompleted; nothing in this module raises it on its
        /// own.
        /// </summary>
        public event Action<EndingGoalRuntime> OnEndingGlalCompletedCompleted;
        


        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<EndingConfig>();

            int index = 0;
            // index counts enabled goals only, so it is a position in goals, not in config.goals.
            // Archives map goals by this position.
            goals = config.goals.Where(t => t.Enable).Select(g => new EndingGoalRuntime(g, index++)).ToArray();

        }

        public void NotifyEndingGlalCompleted(EndingGoalRuntime endingGoalRuntime)
        {
            OnEndingGlalCompletedCompleted?.Invoke(endingGoalRuntime);
        }

        public void Trace(EndingGoalRuntime goal)
        {
            if (goal == currentTrace)
            {
                return;
            }
            else
            {
                // The old trace is cleared first, so at most one mission block exists. Passing
                // null just untraces.
                UnTrace(currentTrace);
                currentTrace = goal;
                if (goal == null)
                {
                    return;
                }
                // Unity object truthiness: a block is created and the mission panel opened only
                // when the goal has no live block.
                if (!goal.missionBlock)
                {
                    goal.missionBlock = MissionSystem.MissionWindow.Instance.CreateEndingStageBlock(goal);
                    UI_Main.Instance.UIRightSSM.InfoWindow.OpenMission();
                }
            }
        }

        public void UnTrace(EndingGoalRuntime goal)
        {
            // Only the currently traced goal can be untraced; other goals are ignored.
            if(goal != currentTrace)
            {
                return;
            }
            else
            {
                if (goal == null)
                {
                    return;
                }
                currentTrace = null;
                if (goal.missionBlock)
                {
                    MissionSystem.MissionWindow.Instance.DestroyMissionBlock(goal.missionBlock);
                    goal.missionBlock = null;
                }
            }
        }

        void IUpdatable.OnUpdate(float dt)
        {
            if (currentTrace != null)
            {
                // A finished goal is untraced on the next update, which removes its block.
                // Otherwise its block is refreshed on every update.
                if (currentTrace.finished)
                {
                    UnTrace(currentTrace);
                }
                else
                {
                    if (currentTrace.missionBlock)
                    {
                        currentTrace.missionBlock.RefreshEndingStage();
                    }
                }
            }
        }

        [Serializable]
        [ArchiveDataIdentity("EndingArchiveData")]
        private class EndingArchiveData : ArchiveData
        {
            /// <summary>
            /// Serializes the live runtime objects. Fields marked NonSerialized, such as the goal
            /// definition and the UI block, are left out.
            /// </summary>
            public EndingGoalRuntime[] goals;
            /// <summary>
            /// -1 means no goal was traced.
            /// </summary>
            public int currentTrace = -1;
        }

        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<EndingArchiveData>();
            if (data.goals?.Length > 0)
            {
                // Goals are matched by position and only the shorter length is copied, so extra
                // saved or current goals are ignored.
                var count = Mathf.Min(goals.Length, data.goals.Length);
                for (int i = 0; i < count; i++)
                {
                    goals[i].Load(data.goals[i]);
                }
            }
            Trace(goals.TryGet(data.currentTrace));
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<EndingArchiveData>();
            data.goals = goals;
            data.currentTrace = goals.IndexOf(currentTrace);
        }
    }

    [Serializable]
    public class EndingGoalRuntime
    {
        [NonSerialized]
        public readonly EndingGoal goal;
        public readonly int index;
        public EndingStageRuntime[] stages;
        public int progress;
        [NonSerialized]
        public MissionSystem.MissionUIBlock missionBlock;
        /// <summary>
        /// progress is the index of the current stage. It equals the stage count once every stage
        /// is done.
        /// </summary>
        public bool finished => stages.Length == progress;
        public EndingStageRuntime currentStage => stages.TryGet(progress);
        
        public EndingGoalRuntime(EndingGoal goal, int index)
        {
            this.goal = goal;
            this.index = index;
            int subIndex = 0;
            stages = goal.stages.ConvertTo(s=>new EndingStageRuntime(s, subIndex++));
            var length = stages.Length;
            for (int i = 0; i < length; i++)
            {
                // Copied on each iteration because the for variable i is shared by all closures
                // and would end at length.
                var stageIndex = i;

                stages[i].onFinish += () => {
                    // Only the current stage's finish advances the goal. A later stage that
                    // finishes early is skipped by the search in the panel callback.
                    if (stageIndex == progress)
                    {
                        FinishStage();
                    }
                };
            }
        }

        public void Load(EndingGoalRuntime archive)
        {
            progress = archive.progress;
            for (int i = 0; i < stages.Length; i++)
            {
                if (i >= archive.stages.Length)
                {
                    break;
                }

                var count = Mathf.Min(stages[i].tasks.Length, archive.stages[i].tasks.Length);
                for (int j = 0; j < count; j++)
                {
                    stages[i].tasks[j].Load(archive.stages[i].tasks[j]);
                }
            }
        }

        private void FinishStage()
        {
            if (finished)
            {
                return;
            }

            // Without a loaded map, progress steps by one at once, with no UI, no skip over
            // finished stages and no task resets.
            if (!Module<MapModule>.Instance.MapIsLoaded)
            {
                progress++;
                return;
            }

            Singleton<TimerManager>.Instance.AddDelayFrameCall(10, () =>
            {
                // Stage numbers are shown 1-based.
                CommonMessageBox.NewSoftMessageBoxV2(goal.titleI18n.GetText(), Framework.I18nMgr.GetFormartText("完成结局阶段任务x", "完成结局阶段任务{0}", progress+1));
                var panel = UI_Main.Instance.uiMainPanel.OpenMileStonePanel2();
                panel.tabControl2.SelectTab(1);
                panel.endingPage.FinishStage(currentStage, () =>
                {
                    var hasNext = false;
                    // Skips stages already finished. With four stages, progress 0, stage 1 done
                    // and stage 2 not, progress becomes 2. If no unfinished stage remains,
                    // progress becomes the stage count.
                    for (int i = progress + 1; i < stages.Length; i++)
                    {
                        if (!stages[i].isFinished)
                        {
                            progress = i;
                            hasNext = true;
                            break;
                        }
                    }
                    if (!hasNext)
                    {
                        progress = stages.Length;
                    }
                    if (!finished)
                    {
                        // Tasks flagged resetOnStart on the new current stage restart from 0.
                        foreach (var task in currentStage.tasks)
                        {
                            if (task.task.resetOnStart)
                            {
                                task.progress = 0;
                            }
                        }
                    }
                    // Stops if the panel was destroyed while the callback was pending; the
                    // progress set above is still kept.
                    if (!panel)
                    {
                        return;
                    }                       
                    if (finished)
                    {
                        // The ending effect plays only while the school has not already ended.
                        if(!Module<SchoolModule>.Instance.ended)
                        {
                            panel.endingEffect.SetData(this);
                            panel.endingEffect.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        panel.endingPage.StartNewStage(currentStage);
                    }

                });
            }, TimerScope.Level);
        }
    }

    [Serializable]
    public class EndingStageRuntime
    {
        [NonSerialized]
        public readonly EndingStage stage;
        public readonly int index;
        public EndingTaskRuntime[] tasks;
        public event Action onFinish;
        /// <summary>
        /// All over an empty task array is true, so a stage without tasks counts as finished.
        /// </summary>
        public bool isFinished => tasks.All(t => t.isFinished);

        public EndingStageRuntime(EndingStage stage, int index)
        {
            this.stage = stage;
            tasks = stage.tasks.ConvertTo(t => new EndingTaskRuntime(t));
            foreach (var task in tasks)
            {
                task.onFinish += Check;
                // Each task is started again after every completed map load. A throwing Start is
                // logged, so the other handlers still run.
                Module<MapModule>.Instance.OnLoadMapCompelete += () =>
                {
                    try
                    {
                        task.Start();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }  
                };
                
            }
        }

        private void Check()
        {
            // onFinish fires on every task finish while all tasks are finished, so
            // EndingGoalRuntime filters by stage index.
            if (isFinished)
            {
                onFinish?.Invoke();
            }
        }
    }

}
