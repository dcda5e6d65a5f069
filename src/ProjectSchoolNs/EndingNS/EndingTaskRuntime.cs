/*
 * Tracks one ending task's progress at runtime and raises onFinish when progress first reaches the
 * task's target. Start picks event subscriptions by the task's concrete type, and each handler
 * either adds one or recomputes progress from module state. Only _progress and bufferedProgress
 * are serialized. Load copies them from a saved instance, and the task itself comes only from the
 * constructor.
 */
using System;
using System.Linq;
using FrameworkNs;
using Helpers2;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.EndingNS
{
    [Serializable]
    public class EndingTaskRuntime
    {
        /// <summary>
        /// Not serialized, so each instance gets its task only through the constructor.
        /// </summary>
        [NonSerialized]
        public readonly EndingTask task;
        [SerializeField]
        [HideInInspector]
        private int _progress;
        public event Action onFinish;
        public int progress
        {
            get { return _progress; }
            set
            {
                // onFinish fires only on a change from unfinished to finished. Setting progress
                // again while finished does not raise it, but falling below the target and
                // reaching it again does.
                var oldFinished = isFinished;
                _progress = value;
                if (isFinished && !oldFinished)
                {
                    onFinish?.Invoke();
                }
            }
        }

        [SerializeField]
        private int bufferedProgress;

        private int targetValue
        {
            get { return task.targetValue; }
        }
        /// <summary>
        /// Uses float division, so 3 of 4 gives 0.75.
        /// </summary>
        public float proportionalProgress => _progress / (float)targetValue;
        public bool isFinished => _progress >= targetValue;

        public EndingTaskRuntime(EndingTask task)
        {
            this.task = task;
        }

        public void Start()
        {
            // The local functions below capture these casts. Each cast is null unless the task has
            // that type.
            var recruitTask = task as RecruitTask;
            var graduateTask = task as GraduateTask;
            var wonderTask = task as WonderTask;
            var satisfactionTask = task as SatisfactionTask;
            var buildOrganizationTask = task as BuildOrganizationTask;
            var clubLevelTask = task as ClubLevelTask;

            switch (task)
            {
                case RecruitTask _:
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.onRecruitStudent += OnRecruitStudent;
                    break;
                case GraduateTask _:
                    Module<ExaminationModule>.Instance.OnGraduate += OnGraduateStudent;
                    Module<CharacterModule>.Instance.StudentSubModule.OnGraduationPhotoEnd +=
                        () =>
                        {
                            // Buffered graduates are added in a single step, so onFinish can fire
                            // at most once here, and the buffer is then cleared.
                            progress += bufferedProgress;
                            bufferedProgress = 0;
                        };
                    break;
                case StudentCountTask studentCountTask:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += () =>
                    {
                        // Progress is recounted from the student list on every count change, not
                        // incremented.
                        progress = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count(s =>
                            s.Job is Student job && job.Level.IsWithinIncluded(1, 3));
                    };
                    break;
                case WonderTask _:
                    Module<MapModule>.Instance.wonderSubModule.onWonderFinishCompletely += OnWonderCompleted;
                    Module<OrganizationModule>.Instance.OnOrganizationRemove += OnOrgRemove;
                    break;
                case BeautyTask beautyTask:
                    Module<SchoolModule>.Instance.OnPurpleStarChange += (old, cur) =>
                    {
                        // Progress mirrors the current purpleStar value.
                        progress = Module<SchoolModule>.Instance.purpleStar;
                    };
                    break;
                case SatisfactionTask _:
                    // Game time when Start runs. Changes within the first 30 game minutes after it
                    // are ignored.
                    var startTime = Module<TimeModule>.Instance.GameTimeSpan.TotalMinutes;
                    Module<CharacterModule>.Instance.SatisfactionSubModule.onSatisfactionChange += () =>
                    {
                        // Changes are ignored while resting or paused and before hour 8.
                        if (Module<TimeModule>.Instance.IsRestOrPause)
                            return;
                        if (Module<TimeModule>.Instance.TimePoint.Hour < 8)
                            return;
                        var allConfig =
                            Zennerix.ResourcesLoader.schoolLoopConfig.GetAllSatisfactionConfig(
                                Module<InfluenceModule>.Instance.InfluenceRank);
                        if (Module<TimeModule>.Instance.GameTimeSpan.TotalMinutes - startTime < 30)
                            return;
                        // If the current rank's lower satisfaction bound is below the task's,
                        // progress drops to -1. A null satisfactionLevel makes the comparison
                        // false.
                        var threshold = allConfig.satisfactionRange.x;
                        if (threshold < satisfactionTask.satisfactionLevel?.satisfactionRange.x)
                            progress = -1;
                    };
                    // Each new game day adds one. Exceptions from Add1, including those from
                    // onFinish handlers, are logged instead of propagating to the day-start event.
                    Module<TimeModule>.Instance.OnGameDayStart += new GameDayEvent((day) =>
                    {
                        try
                        {
                            Add1();
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    });
                    break;
                case BuildOrganizationTask _:
                    Module<OrganizationModule>.Instance.OnBuildNewOrganization += OnOrgCreated;
                    // An organization with this template that already exists at Start counts as
                    // done.
                    if (Module<OrganizationModule>.Instance.TryGetOrgainzations(buildOrganizationTask.orgID,
                            out var list) && list.Count > 0)
                    {
                        progress = 1;
                    }

                    break;
                case BuildClubTask buildClubTask:
                    Module<OrganizationModule>.Instance.OnBuildNewOrganization += (Organization ob) =>
                    {
                        OnAnyClubChange();
                    };
                    Module<OrganizationModule>.Instance.OnOrganizationRemove += (OrganizationBase ob) =>
                    {
                        OnAnyClubChange();
                    };
                    // Syncs progress with the current club count before any event arrives.
                    OnAnyClubChange();
                    break;
                case ClubLevelTask _:
                    Module<ClubModule>.Instance.onLevelUp += OnClubLevelUp;
                    // The break makes at most one existing club count, even if several qualify.
                    foreach (var club in Module<ClubModule>.Instance.ClubDict.Values)
                    {
                        if (club.Level >= clubLevelTask.level)
                        {
                            Add1();
                            break;
                        }
                    }

                    break;
            }

            void OnRecruitStudent(Student student)
            {
                // Students whose target major difficulty is below majorStar are ignored.
                if (student.TargetMajor.difficulty < recruitTask.majorStar)
                    return;

                Add1();
            }

            void OnGraduateStudent(TargetMajorItem major)
            {
                if (major.difficulty < graduateTask.majorStar)
                    return;

                // Counted into the buffer instead of progress until the photo event.
                bufferedProgress++;
            }

            void OnOrgRemove(OrganizationBase ob)
            {
                // Any organization removal triggers a full recount of completed wonders.
                OnWonderCompleted(null);
            }

            void OnWonderCompleted(Wonder wonder)
            {
                // Counts completely finished wonders at the task's level; the wonder argument
                // itself is not read.
                progress = Module<MapModule>.Instance.wonderSubModule.orgDict.Values.Count(w =>
                    w.config.level == wonderTask.level && w.isCompletelyFinished);
            }

            void OnOrgCreated(Organization org)
            {
                // Progress is set to 1, not added to, so later matching organizations keep it at
                // 1.
                if (org.TemplateId == buildOrganizationTask.orgID)
                {
                    progress = 1;
                }
            }

            void OnClubLevelUp(ClubBase club)
            {
                if (club.Level >= clubLevelTask.level)
                {
                    Add1();
                }
            }
        }

        private void Add1()
        {
            progress++;
        }

        private void Remove1()
        {
            progress--;
        }

        public void Load(EndingTaskRuntime archive)
        {
            // Assigning through the progress setter raises onFinish if the loaded value reaches
            // the target.
            progress = archive.progress;
            bufferedProgress = archive.bufferedProgress;
        }

        private void OnAnyClubChange()
        {
            // Progress mirrors the club module's BuildClubCount instead of counting events.
            progress = Module<ClubModule>.Instance.BuildClubCount;
        }
    }
}
