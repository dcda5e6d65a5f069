/*
 * Runs the school's periodic examination and keeps its history. Game-day time points publish a
 * mission, show notices and start the exam. Starting the exam grades every student class by class
 * and rolls the results up through grade, major and school totals. It then ranks the friendly
 * schools and totals the currency rewards. Ending the exam fades the screen, jumps the clock to
 * the next month, applies level-ups, failures, influence and rewards, and autosaves, raising
 * events at each stage. A rolling record list and two counters are saved through the archive
 * interfaces, and a preview result is rebuilt every five game minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Fenbemex;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Assertions;
using Helpers2;

namespace ProjectSchoolNs.ExamNs
{
    [After(typeof(TimeModule))]
    [After(typeof(SchoolModule))]
    public class ExaminationModule : Module<ExaminationModule>, IArchiveableModule, IArchiveAfterLoadProcessModule
    {
        /// <summary>
        /// Saved form of the module. Only the record history and the two counters persist, so
        /// SchoolExamResult is not saved, and PerformanceSchoolExamResult is rebuilt after loading.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentity("ExaminationData")]
        class ExaminationModuleArchiveData : ArchiveData
        {
            /// <summary>
            /// Never holds more than ten entries, because CalculateExamination trims the list
            /// before any save can see it.
            /// </summary>
            public ExamResultRecord[] ExamResults;
            public int NormalGraduateCount;
            public int ExamCount;
        }

        /// <summary>
        /// Ordered oldest first. CalculateExamination appends each new record and drops index 0
        /// once the count passes ten.
        /// </summary>
        public List<ExamResultRecord> ExamResultRecords { get; } = new List<ExamResultRecord>();

        /// <summary>
        /// Assigned in OnLoad. Every time point, score factor and reward curve below reads it, so
        /// OnLoad must run before OnStart.
        /// </summary>
        public ExaminationModuleConfig examinationModuleConfig;

        public float PassLine => examinationModuleConfig.PassLine;

        /// <summary>
        /// Raised only when the panel opened by ShowExamResualt is closed.
        /// </summary>
        public event Action OnExamEnd;

        /// <summary>
        /// Raised at the end of CalculateExamination, before the fade and the time jump.
        /// </summary>
        public event Action<SchoolExamResult> OnCalcExam;

        /// <summary>
        /// Raised last in the exam flow, after the autosave and OnExamCompletedAfterSave.
        /// </summary>
        public event Action<SchoolExamResult> OnFinishExam;

        public event Action OnExamCompletedBeforeSave;

        public event Action OnExamCompletedAfterSave;

        /// <summary>
        /// The argument is the number of graduates in the exam just calculated; raised only when
        /// that number is positive.
        /// </summary>
        public event Action<int> OnAddGraduate;

        public event Action OnGraduateCountChanged;

        /// <summary>
        /// Set by UpdateRemaing as 6 minus the current day of the month: day 2 gives 4, and any day
        /// after 6 gives a negative value.
        /// </summary>
        public int TimeRemaing;

        /// <summary>
        /// Running total of graduates over all exams; CalculateExamination adds to it and the
        /// archive restores it.
        /// </summary>
        public int NormalGraduateCount { get; private set; }
        public int GraduateCount => NormalGraduateCount;

        /// <summary>
        /// Newest record in the history, or null while the history is empty.
        /// </summary>
        public ExamResultRecord ExamResultRecord
        {
            get
            {
                if (ExamResultRecords.Count <= 0)
                {
                    return null;
                }

                var list = ExamResultRecords;
                var index = list.Count - 1;
                return list[index];
            }
        }

        /// <summary>
        /// Second newest record, or null while fewer than two records exist.
        /// </summary>
        public ExamResultRecord LastExamResultRecord
        {
            get
            {
                if (ExamResultRecords.Count <= 1)
                {
                    return null;
                }

                var list = ExamResultRecords;
                var index = list.Count - 2;
                return list[index];
            }
        }

        /// <summary>
        /// Result of the last real exam, written only by CalculateExamination. All later reward,
        /// level-up and panel steps read it; it stays null until an exam has run in this session.
        /// </summary>
        public SchoolExamResult SchoolExamResult { get; private set; }

        /// <summary>
        /// Preview rebuilt every five game minutes and after loading. Computing it writes
        /// per-student and per-class results and friendly-school scores, exactly as a real exam
        /// does.
        /// </summary>
        public SchoolExamResult PerformanceSchoolExamResult { get; private set; }

        public event Action<int> OnTimeRemainChanged;

        public event Action OnRefreshPreviewResult;

        public event Action OnCharacterUpgrade;


        /// <summary>
        /// Incremented at the start of every exam, including ones skipped because there are no
        /// students.
        /// </summary>
        public int ExamCount { get; private set; }

        protected override void OnLoad()
        {
            base.OnLoad();

            // Loaded here, before OnStart registers the time points it names.
            examinationModuleConfig = GetConfig<ExaminationModuleConfig>();

            // Removed again in OnUnload, so the two calls must stay paired.
            Module<MapModule>.Instance.OnLoadMapCompelete += OnMapLoaded;
        }

        /// <summary>
        /// Every hook added here has a matching removal in OnStop with the same handler; a new hook
        /// needs both.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            //TimeModule相关
            Module<TimeModule>.Instance.OnDayChanged.AddListener(OnDayChanged);
            // Drives RefreshPerformance, so the preview result is never more than five game
            // minutes old.
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshPerformance);
            Module<TimeModule>.Instance.AddGameDayTimePointEvent(examinationModuleConfig.PublishTimePoint, OnTriggerPublishTimePoint);
            Module<TimeModule>.Instance.AddGameDayTimePointEvent(examinationModuleConfig.ExamTimePoint, OnTriggerExamTimePoint);
            Module<TimeModule>.Instance.AddGameDayTimePointEvent(examinationModuleConfig.GraduationReturnPoint, OnTriggerGraduationReturnPoint);
            // Each notify entry registers the same handler at its own time point;
            // TriggerExamNotify then works out which entry fired.
            if (examinationModuleConfig.ExamNotifyConfigs != null)
            {
                foreach (var item in examinationModuleConfig.ExamNotifyConfigs)
                {
                    Module<TimeModule>.Instance.AddGameDayTimePointEvent(item.ExamTimePoint, TriggerExamNotify);
                }
            }
        }

        /// <summary>
        /// Scans the notify entries for the first one whose time point equals the one that fired
        /// and shows its message. The break means at most one box is shown per call.
        /// </summary>
        private void TriggerExamNotify(GameDayTimePoint gameDayTimePoint)
        {
            foreach (var item in examinationModuleConfig.ExamNotifyConfigs)
            {
                if (item.ExamTimePoint != gameDayTimePoint)
                {
                    continue;
                }
                CommonMessageBox.NewSoftMessageBoxV2(examinationModuleConfig.ExamNotifyTitle.GetText(), item.MessageI18n.GetText(), examinationModuleConfig.ExamNotifyIcon);
                break;
            }
        }

        /// <summary>
        /// Mirrors OnStart, with the same null check on the notify list, so no handler outlives the
        /// module.
        /// </summary>
        protected override void OnStop()
        {
            if (examinationModuleConfig.ExamNotifyConfigs != null)
            {
                foreach (var item in examinationModuleConfig.ExamNotifyConfigs)
                {
                    Module<TimeModule>.Instance.RemoveGameDayTimePointEvent(item.ExamTimePoint, TriggerExamNotify);
                }
            }
            Module<TimeModule>.Instance.RemoveGameDayTimePointEvent(examinationModuleConfig.ExamTimePoint, OnTriggerExamTimePoint);
            Module<TimeModule>.Instance.RemoveGameDayTimePointEvent(examinationModuleConfig.PublishTimePoint, OnTriggerPublishTimePoint);
            Module<TimeModule>.Instance.RemoveGameDayTimePointEvent(examinationModuleConfig.GraduationReturnPoint, OnTriggerGraduationReturnPoint);
            Module<TimeModule>.Instance.OnDayChanged.RemoveListener(OnDayChanged);
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshPerformance);

            base.OnStop();
        }

        /// <summary>
        /// Goes through WaitToStartExamination instead of starting directly, so the start waits on
        /// GlobalStateModule.
        /// </summary>
        private void OnTriggerExamTimePoint(GameDayTimePoint gamedaytimepoint)
        {
            WaitToStartExamination();
        }

        /// <summary>
        /// An id of 0 means no return mission is configured.
        /// </summary>
        private void OnTriggerGraduationReturnPoint(GameDayTimePoint gamedaytimepoint)
        {
            if (examinationModuleConfig.GraduationReturnMissionId != 0)
            {
                Module<MissionModule>.Instance.OpenGraphMission(examinationModuleConfig.GraduationReturnMissionId);
            }
        }

        /// <summary>
        /// Passes StartExamination to GlobalStateModule.ApplyFor as the callback, together with a
        /// localized notice text.
        /// </summary>
        public void WaitToStartExamination()
        {
            Module<GlobalStateModule>.Instance.ApplyFor(StartExamination, Framework.I18nMgr.GetText("key建造模式即将开始考试title", "即将开始考试"));
        }

        protected override void OnUnload()
        {
            Module<MapModule>.Instance.OnLoadMapCompelete -= OnMapLoaded;
            base.OnUnload();
        }

        /// <summary>
        /// An id of 0 means no publish mission is configured.
        /// </summary>
        private void OnTriggerPublishTimePoint(GameDayTimePoint gameDayTimePoint)
        {
            if (examinationModuleConfig.PublishMissionId != 0)
            {
                Module<MissionModule>.Instance.OpenGraphMission(examinationModuleConfig.PublishMissionId);
            }
        }

        /// <summary>
        /// Both day arguments are ignored; the remaining count is derived from the current date
        /// alone.
        /// </summary>
        private void OnDayChanged(int pre, int cur)
        {
            UpdateRemaing();
        }

        /// <summary>
        /// The catch logs any failure, so an exception is not thrown back through the map-load
        /// event to its other subscribers.
        /// </summary>
        private void OnMapLoaded()
        {
            try
            {
                UpdateRemaing();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void RefreshPerformance()
        {
            // Uses the same calculation as a real exam, so the preview also overwrites stored
            // student and class results.
            var performance = CalculateSchoolExamResult();

            PerformanceSchoolExamResult = performance;

            OnRefreshPreviewResult?.Invoke();
        }

        /// <summary>
        /// Example: on day 5 of the month TimeRemaing becomes 1, and listeners receive 1.
        /// </summary>
        private void UpdateRemaing()
        {
            var dateTime = Module<TimeModule>.Instance.GameDateTime;
            var day = dateTime.Day;

            TimeRemaing = 6 - day;

            OnTimeRemainChanged?.Invoke(TimeRemaing);
        }

        /// <summary>
        /// Hides bag items and takes the icon-drawer and time-simulation locks keyed on this
        /// module. Those locks are released only in the fade-out callback of
        /// EndExaminationWithFade. With no students the exam is skipped, after the festival-end
        /// mission when one is active. Otherwise the exam mission opens and its close ends the
        /// exam.
        /// </summary>
        void StartExamination()
        {
            Module<CharacterModule>.Instance.HideAllCharacterBagItem();
            Module<SceneIconDrawerModule>.Instance.AddDrawerLocker(this);
            Module<TimeModule>.Instance.AddTimeSimulationLocker(this);
            // Counted before the student check, so skipped exams also increase ExamCount.
            ExamCount++;

            if (Module<CharacterModule>.Instance.StudentSubModule.studentList.Count == 0)
            {
                if (Module<FestivalModule>.Instance.currentFestival)
                {
                    // Skip waits until the festival mission closes; if the mission cannot be
                    // opened, Skip runs immediately.
                    var grph = Module<MissionModule>.Instance.OpenGraphMission(Module<FestivalModule>.Instance.config.endFestivalMissionID);
                    if (grph)
                    {
                        grph.OnMissionClose += Skip;
                    }
                    else
                    {
                        Skip();
                    }
                }
                else
                {
                    Skip();
                }
            }
            else
            {
                var examMissionGraph = Module<MissionModule>.Instance.OpenGraphMission(examinationModuleConfig.ExamMissionId);
                if (examMissionGraph)
                {
                    examMissionGraph.OnMissionClose += EndExaminationWithFade;
                }

                // Runs right after the mission opens, so SchoolExamResult is ready while the
                // mission plays and before its close calls EndExaminationWithFade.
                CalculateExamination();
            }
        }

        /// <summary>
        /// The order matters: EndExaminationWithFade and its callbacks read SchoolExamResult, so
        /// the calculation must come first.
        /// </summary>
        void Skip()
        {
            CalculateExamination();
            EndExaminationWithFade();
        }

        /// <summary>
        /// Builds the result, then the rewards it carries, then the history record, then updates
        /// counters and events. CalcSchoolExamReward must run before GiveExamContribution later
        /// reads ContributionRewards.
        /// </summary>
        private void CalculateExamination()
        {
            SchoolExamResult = CalculateSchoolExamResult();
            CalcSchoolExamReward(SchoolExamResult);
            Module<OtherForcesModule>.Instance.ExamCompleted();
            var record = CreateExamResultRecord(SchoolExamResult);
            // Counts exams whose record is assessed as great in the statistics module.
            if (record.ExamAssess == ExamAssess.great)
            {
                Module<StatisticsModule>.Instance.examGoodCount++;
            }

            NormalGraduateCount += record.NormalGraduateCount;
            ExamResultRecords.Add(record);

            // Caps the history at ten: an eleventh record pushes out the oldest one.
            if (ExamResultRecords.Count > 10)
            {
                ExamResultRecords.RemoveAt(0);
            }

            // The graduate events fire only when this exam produced graduates.
            if (record.NormalGraduateCount > 0)
            {
                OnAddGraduate?.Invoke(record.NormalGraduateCount);
                OnGraduateCountChanged?.Invoke();
            }

            OnCalcExam?.Invoke(SchoolExamResult);
        }

        /// <summary>
        /// Copies only the counts, rank and current game time, so a record stays small enough to
        /// save.
        /// </summary>
        private ExamResultRecord CreateExamResultRecord(SchoolExamResult schoolExamResult)
        {
            var record = new ExamResultRecord();

            record.Ticks = Module<TimeModule>.Instance.GameDateTime.Ticks;
            record.FailCount = schoolExamResult.FailCount;
            record.PassedCount = schoolExamResult.PassedCount;
            record.NormalGraduateCount = schoolExamResult.GraduateStudents.Count;
            record.ScoreRank = schoolExamResult.ScoreRank;

            return record;
        }

        /// <summary>
        /// Pauses the UI and fades to black over 0.5 s. It restores the main UI and map, then jumps
        /// the clock to the next month while autosave, day-start and music changes are locked.
        /// After a one-second scaled delay it fades back, releases the exam locks, applies
        /// level-ups, failures, influence and rewards, and autosaves. The completion events fire in
        /// a fixed order around that save.
        /// </summary>
        public void EndExaminationWithFade()
        {
            Module<TimeModule>.Instance.SetUIPause(true);

            Singleton<BlackFadeManager>.Instance.FadeIn(0.5f, () =>
            {
                new UI_Main.GameEvent_ShowMainUI().Invoke();

                UI_Main.Instance.SceneUIRoot.gameObject.SetActive(true);
                Module<MapModule>.Instance.ShowMap();

                Module<SceneIconModule>.Instance.visibleLayer = SceneIconLayer.All;
                SingletonMonoBehaviour<BackGroundManager>.Instance.ModifyBackground(BackGroundManager.BackGroundType.BG, false, 0);

                //Skip
                var gameTimePoint = Module<TimeModule>.Instance.TimePoint;

                var monthBeginDataTime = new GameDateTime(gameTimePoint.Year, gameTimePoint.Month, 1);
                var nextMonthDateTime = monthBeginDataTime.AddMonths(1);

                var skipDateTimeSpan = nextMonthDateTime - Module<TimeModule>.Instance.GameDateTime;

                // Captured before the jump, so the level-up check after the fade uses the
                // sub-level in force when the exam was held.
                var tempSubLevel = Module<GameLoopSpeedModule>.Instance.subLevel;

                //跳过的时候不考虑存档时间
                Module<GameControlModule>.Instance.UnregisterAutoSaveLocker(this);
                // Paired with the unregister just above. This lock is held across the jump and
                // released right before the explicit AutoSave in the final callback.
                Module<GameControlModule>.Instance.RegisterAutoSaveLocker(this);

                //跳过的时候锁定时间
                Module<TimeModule>.Instance.GameDayStartLock.Lock(this);

                // Music is muted and locked for the jump; the lock is released in the delayed call
                // below.
                Singleton<BGMManager>.Instance.PlayGamePlayMute();
                Singleton<BGMManager>.Instance.AddStateChangeLocker(this);

                // The +1 offsets the truncation of TotalDays, so the jump covers the whole partial
                // day.
                Module<TimeModule>.Instance.JumpTimeByDay((int)skipDateTimeSpan.TotalDays + 1);

                // The one-second delay uses scaled game time, and the timer is scoped to the game.
                Singleton<TimerManager>.Instance.AddDelayCall(1.0f, TimeMode.Scale, () =>
                {
                    Singleton<BGMManager>.Instance.RemoveStateChangeLocker(this);

                    // The music state lock passes from this module to the SpeechModule instance.
                    Singleton<BGMManager>.Instance.AddStateChangeLocker(Module<SpeechModule>.Instance);

                    Singleton<BlackFadeManager>.Instance.FadeOut(0.5f, () =>
                    {
                        // A failure in any of these steps is logged. The event, the unlock and the
                        // autosave below still run, so the game is not left locked.
                        try
                        {
                            Module<TimeModule>.Instance.RemoveTimeSimulationLocker(this);
                            Module<SceneIconDrawerModule>.Instance.RemoveDrawerLocker(this);

                            Module<TimeModule>.Instance.SetUIPause(false);

                            // Example: with LoopWeek 4, level-ups happen only when the stored
                            // sub-level is 3 or more. This matches the graduation condition in
                            // CalcExamBestCharacter.
                            if (tempSubLevel >= Module<GameLoopSpeedModule>.Instance.LoopWeek - 1)
                            {
                                CheckLevelUp();
                            }

                            // Runs on every exam, whether or not CheckLevelUp ran.
                            CheckFailed();
                            // Adds the result's InfluenceAdded value to the influence list under a
                            // fixed key.
                            Module<InfluenceModule>.Instance.InfluenceAddedList.Add(new InfluenceModule.InfluenceAdded("考试结果影响", Framework.I18nMgr.GetText("考试结果影响"), SchoolExamResult.InfluenceAdded, 2880));
                            GiveExamReward();
                        }
                        catch (Exception ex)
                        {
                            UnityEngine.Debug.LogException(ex);
                        }

                        // Event order: before-save listeners run, then the day lock and autosave
                        // lock are released, AutoSave runs, and then the after-save and finish
                        // events fire.
                        OnExamCompletedBeforeSave?.Invoke();

                        Module<TimeModule>.Instance.GameDayStartLock.Unlock(this);
                        Module<GameControlModule>.Instance.UnregisterAutoSaveLocker(this);
                        Module<GameControlModule>.Instance.AutoSave();

                        OnExamCompletedAfterSave?.Invoke();

                        OnFinishExam?.Invoke(SchoolExamResult);
                    });
                }, TimerScope.Game);
            });
        }

        void GiveExamReward()
        {
            GiveExamContribution();
        }

        /// <summary>
        /// Credits each contribution reward built by CalcSchoolExamReward as a bonus. It does
        /// nothing when there is no result or the list is empty.
        /// </summary>
        void GiveExamContribution()
        {
            var result = SchoolExamResult;
            if (result == null)
                return;
            if (result.ContributionRewards.Count <= 0)
                return;
            for (int i = 0; i < result.ContributionRewards.Count; i++)
            {
                Module<SchoolModule>.Instance.ModifyCurrency(result.ContributionRewards[i].CurrencyType, result.ContributionRewards[i].Amount, MoneyUseType.bonus);
            }
        }

        /// <summary>
        /// Refreshes the school score, then opens the result panel for the current
        /// SchoolExamResult. Passing false jumps the panel tween to its end. Closing the panel
        /// raises OnExamEnd through EndExam.
        /// </summary>
        public ExamPerformancePanel ShowExamResualt(bool playerTween)
        {
            Module<OtherForcesModule>.Instance.RefreshSchoolScore();

            var examPerformancePanel = ObjectTable.GetUIDataInstanceComponment<ExamPerformancePanel>("ExamPerformancePanel", UILayer.TopUI);
            examPerformancePanel.OpenPanel();
            examPerformancePanel.SetData(SchoolExamResult);

            if (playerTween == false)
            {
                examPerformancePanel.mainTween.normalizedTime = 1;
            }

            examPerformancePanel.OnClose.AddListener(EndExam);

            return examPerformancePanel;
        }

        private void EndExam()
        {
            OnExamEnd?.Invoke();
        }

        /// <summary>
        /// The Unity null check skips panels that are missing or already destroyed.
        /// </summary>
        public void RecycleExamResualt(UIPanelBase examPerformancePanel)
        {
            if (examPerformancePanel)
            {
                examPerformancePanel.DestoryPanel();
            }
        }

        /// <summary>
        /// Applies the stored result: handles each student's pass and fail results, upgrades those
        /// students and all classes, and refreshes every teaching pipeline. The term counter then
        /// advances under the condition below.
        /// </summary>
        void CheckLevelUp()
        {
            var result = SchoolExamResult;
            if (result == null)
                return;

            Module<CharacterModule>.Instance.StudentSubModule.HandleStudentExamResult(result.PassedResults);
            Module<CharacterModule>.Instance.StudentSubModule.HandleStudentExamResult(result.FailResults);

            Module<CharacterModule>.Instance.StudentSubModule.StudentUpgrade(result.PassedResults, true);
            Module<CharacterModule>.Instance.StudentSubModule.StudentUpgrade(result.FailResults, true);
            Module<OrganizationModule>.Instance.ClassSubModule.UpgradeAllClasses();
            foreach (var pipeline in Module<TeachingPipelineModule>.Instance.pipelines)
            {
                pipeline.RefreshAfterExam();
            }

            // Example: with Term 0 and no graduates the term stays 0; once Term is non-zero, every
            // level-up exam advances it.
            if (Module<SchoolModule>.Instance.Term != 0 || result.GraduateStudents.Count > 0)
            {
                Module<SchoolModule>.Instance.Term++;
                Module<StatisticsModule>.Instance.graduateTimes++;
            }
        }

        /// <summary>
        /// Pays a graduation bonus from the level curve and shows a message box. It returns early
        /// when there is no result or no graduates.
        /// </summary>
        public void GainGraduateMoney()
        {
            var result = SchoolExamResult;
            if (result == null)
                return;
            if (result.GraduateStudents.Count <= 0)
                return;
            // Example: a curve value of 1000 with 5 graduates gives 1000 × 5 × 0.36 = 1800.
            // FloorToInt drops any fraction.
            int bonus = Mathf.FloorToInt(examinationModuleConfig.BaseBonusByLevel.Evaluate(Module<SchoolModule>.Instance.SmoothLv) * result.GraduateStudents.Count * 0.36f);
            Module<SchoolModule>.Instance.AddMoney(bonus, MoneyUseType.bonus);
            var config = new CommonButton.CommonButtonConfig[] { CommonButton.NewConfirmConfig() };
            CommonMessageBox.NewBox(
                Framework.I18nMgr.GetText("毕业奖金"),
                Framework.I18nMgr.GetFormartText("收入：学生毕业奖金", "有{0}名学生毕业了，教育局补贴了一些奖金！请再接再厉！", result.GraduateStudents.Count.ToString()),
                "graduateIcon",
                config
                );
        }

        /// <summary>
        /// Handles only the fail results; it returns quietly when no exam result exists.
        /// </summary>
        void CheckFailed()
        {
            var result = SchoolExamResult;
            if (result == null)
                return;

            Module<CharacterModule>.Instance.StudentSubModule.HandleStudentExamResult(result.FailResults);
        }

        /// <summary>
        /// Grades all students and fills the buckets first, then scores the majors and the school,
        /// and then ranks the schools. Ranking reads SchoolScore, so it must follow the scoring
        /// step.
        /// </summary>
        public SchoolExamResult CalculateSchoolExamResult()
        {
            var dateTime = Module<TimeModule>.Instance.GameDateTime;
            var schoolExamResult = new SchoolExamResult(dateTime.Year, dateTime.Month);

            CalcExamBestCharacter(schoolExamResult);

            CalcMajorData(schoolExamResult);

            CalSchoolRank(schoolExamResult);

            return schoolExamResult;
        }

        /// <summary>
        /// The player's school uses its real SchoolScore. Every other friendly school gets an
        /// estimate from its stakes in the student sources: per source, an estimated student count
        /// is split into perfect, 60 %, pass and fail shares by ratios configured for the major's
        /// difficulty. Each share is then weighted by the matching score factor and the difficulty
        /// curve.
        /// </summary>
        private void CalSchoolRank(SchoolExamResult schoolExamResult)
        {
            //计算每所学校的总分
            foreach (var friendlySchool in Module<OtherForcesModule>.Instance.friendlySchoolList)
            {
                int examScore = 0;

                if (friendlySchool == Module<OtherForcesModule>.Instance.currentSchoolInstance)
                {
                    //当前的玩家学校就用真实数据计算
                    examScore = schoolExamResult.SchoolScore;
                }
                else
                {
                    foreach (var studentSource in Module<StudentSourcesModule>.Instance.studentSourceInstanceDict)
                    {
                        if (studentSource.Value.investors.ContainsKey(friendlySchool.config.Id))
                        {
                            // Example: stake 0.5, level total 40 and multiplier 1.2 give 24
                            // students after the int cast truncates.
                            var studentCount = (int)(studentSource.Value.investors[friendlySchool.config.Id].stake * studentSource.Value.currentLevel.totalCount * friendlySchool.config.studentCountMul);
                            // Difficulty is used as a 1-based index, so it must be at least 1 and
                            // within examSoreConfig.
                            var passDotSix = studentCount * friendlySchool.config.examSoreConfig[studentSource.Value.targetMajor.difficulty - 1].passDot60Ratio;
                            var perfact = studentCount * friendlySchool.config.examSoreConfig[studentSource.Value.targetMajor.difficulty - 1].prefactRatio;
                            var passed = studentCount * friendlySchool.config.examSoreConfig[studentSource.Value.targetMajor.difficulty - 1].passRatio;
                            var failed = studentCount * friendlySchool.config.examSoreConfig[studentSource.Value.targetMajor.difficulty - 1].filedRatio;

                            // Each term is truncated to int separately before it is added.
                            examScore += (int)(examinationModuleConfig.PerfectScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(studentSource.Value.targetMajor.difficulty) * perfact);
                            examScore += (int)(examinationModuleConfig.PassDotSixScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(studentSource.Value.targetMajor.difficulty) * passDotSix);
                            examScore += (int)(examinationModuleConfig.PassScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(studentSource.Value.targetMajor.difficulty) * passed);
                            examScore += (int)(examinationModuleConfig.badScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(studentSource.Value.targetMajor.difficulty) * failed);
                        }
                    }
                }

                friendlySchool.examScore = examScore;
            }

            // Sorting runs after every school has its score, so the rank sees this exam's values.
            Module<OtherForcesModule>.Instance.SortFriendlySchoolExamScoreRank();
        }

        /// <summary>
        /// Scores each major and its grade entries, numbering majors 0, 1, 2… in dictionary
        /// enumeration order. The school total is scored last, after its majors.
        /// </summary>
        private void CalcMajorData(SchoolExamResult schoolExamResult)
        {
            int displayIndex = 0;
            foreach (var kvp in schoolExamResult.MajorResult)
            {
                kvp.Value.CalculateScore();
                foreach (var item in kvp.Value.GradeResult)
                {
                    item.CalculateScore();
                }
                kvp.Value.displayIndex = displayIndex;

                displayIndex++;
            }

            schoolExamResult.CalculateScore();
        }

        /// <summary>
        /// Grades grades 1 to yearGradeCount and merges each grade into the school result. Every
        /// graded student is sorted into pass (plus perfect) or fail (plus 60 %) buckets at school,
        /// major and major-grade level. GradeResult is indexed by Level - 1, so a student's level
        /// must lie within the grade range.
        /// </summary>
        private void CalcExamBestCharacter(SchoolExamResult schoolExamResult)
        {
            // The pooled set is returned when the scope ends; it only tracks who was graded, for
            // the not-involved pass at the end.
            using var attendStudents = CollectionPool.GetHashSetScope<CharacterEntity>(out var characterEntities);
            for (var i = 1; i <= GameModeModule.yearGradeCount; i++)
            {
                var gradeExamResult = CalculateGradeExamResult(i);
                schoolExamResult.CategoryValue += gradeExamResult.CategoryValue;
                schoolExamResult.GradeResult.Add(gradeExamResult);
                schoolExamResult.MajorProgress += gradeExamResult.MajorProgress;
                foreach (var studentExamResult in gradeExamResult.PassedResults.Concat(gradeExamResult.FailResults))
                {
                    characterEntities.Add(studentExamResult.character);
                    schoolExamResult.AttendedStudents.Add(studentExamResult.character);

                    var curStudent = studentExamResult.character.Job as Student;

                    if (curStudent == null)
                    {
                        continue;
                    }

                    // Example: sub-level 3 with LoopWeek 4 gives 4 ≥ 4. Top-grade students then
                    // count as graduates whether they passed or failed.
                    int finalSpeedlevel = Module<GameLoopSpeedModule>.Instance.subLevel + 1;
                    if (curStudent.Level == GameModeModule.yearGradeCount && finalSpeedlevel >= Module<GameLoopSpeedModule>.Instance.LoopWeek)
                    {
                        schoolExamResult.GraduateStudents.Add(studentExamResult.character);
                    }

                    if (!schoolExamResult.MajorResult.ContainsKey(curStudent.TargetMajor.id))
                    {
                        // Major entries are created lazily from the first student met in each
                        // major.
                        schoolExamResult.MajorResult.Add(curStudent.TargetMajor.id, new MajorExamResult(curStudent.studentSource));
                    }

                    if (studentExamResult.IsPass)
                    {
                        schoolExamResult.PassedResults.Add(studentExamResult);

                        schoolExamResult.MajorResult[curStudent.TargetMajor.id].PassedResults.Add(studentExamResult);
                        schoolExamResult.MajorResult[curStudent.TargetMajor.id].GradeResult[curStudent.Level - 1].PassedResults.Add(studentExamResult);

                        if (studentExamResult.IsPerfect)
                        {
                            schoolExamResult.PerfectResults.Add(studentExamResult);

                            schoolExamResult.MajorResult[curStudent.TargetMajor.id].PerfectResults.Add(studentExamResult);
                            schoolExamResult.MajorResult[curStudent.TargetMajor.id].GradeResult[curStudent.Level - 1].PerfectResults.Add(studentExamResult);
                        }
                    }
                    else
                    {
                        schoolExamResult.FailResults.Add(studentExamResult);
                        schoolExamResult.MajorResult[curStudent.TargetMajor.id].FailResults.Add(studentExamResult);
                        schoolExamResult.MajorResult[curStudent.TargetMajor.id].GradeResult[curStudent.Level - 1].FailResults.Add(studentExamResult);

                        if (studentExamResult.IsPassDotSix)
                        {
                            schoolExamResult.FailDotSixResults.Add(studentExamResult);
                            schoolExamResult.MajorResult[curStudent.TargetMajor.id].FailDotSixResults.Add(studentExamResult);
                            schoolExamResult.MajorResult[curStudent.TargetMajor.id].GradeResult[curStudent.Level - 1].FailDotSixResults.Add(studentExamResult);
                        }
                    }
                }
            }

            // Example: grade averages 0.6, 0.9 and 0 give 1.5 / 3 = 0.5. A grade with no classes
            // still counts in the divisor.
            if (schoolExamResult.MajorProgress > 0f)
            {
                schoolExamResult.MajorProgress /= GameModeModule.yearGradeCount;
            }

            // Students in the student list who hold the Student job but were graded in no class
            // are listed as not involved.
            foreach (var student in Module<CharacterModule>.Instance.StudentSubModule.studentList)
            {
                if (student.Job is Student && characterEntities.Contains(student) == false)
                {
                    schoolExamResult.NotInvolvedStudents.Add(student);
                }
            }
        }

        /// <summary>
        /// Raised from CalcSchoolExamReward once for each passing level-3 student.
        /// </summary>
        public event Action<TargetMajorItem> OnGraduate;

        /// <summary>
        /// Sums rewards by currency: passing students get their perfect or pass reward, and failing
        /// students who reached 60 % get their level's low reward. Each total is then scaled by the
        /// speed factors and stored. It also opens the graduate mission for special level-3
        /// students who sat the exam, whether they passed or not.
        /// </summary>
        void CalcSchoolExamReward(SchoolExamResult schoolExamResult)
        {
            Dictionary<CurrencyType, int> rewards = new Dictionary<CurrencyType, int>();
            foreach (var item in schoolExamResult.PassedResults)
            {
                if (item.character.Job is Student curStudent)
                {
                    var major = curStudent.TargetMajor;
                    // A pass at level 3 adds one completion to the major's count and raises
                    // OnGraduate.
                    if (curStudent.Level == 3)
                    {
                        Module<CharacterModule>.Instance.StudentSubModule.majorCompleteDict.AddValueUnsafe(major.id, 1);
                        OnGraduate?.Invoke(major);
                    }

                    CurrencyPacket resultCp;

                    if (item.IsPerfect)
                    {
                        resultCp = curStudent.studentSource.GetPerfectReward(major, curStudent.Level, true);
                    }
                    else
                    {
                        resultCp = major.GetPassReward(curStudent.Level, true);
                    }

                    foreach (var value in resultCp.GetValidItems())
                    {
                        var currencyType = value.Item1;
                        var amount = value.Item2;
                        // TryGetValue leaves 0 for an unseen currency, so the first amount simply
                        // becomes the total.
                        rewards.TryGetValue(currencyType, out var currentAmount);
                        rewards[currencyType] = currentAmount + amount;
                    }
                }
            }

            foreach (var item in schoolExamResult.FailResults)
            {
                if (item.character.Job is Student curStudent)
                {
                    var major = curStudent.TargetMajor;

                    if (item.IsPassDotSix)
                    {
                        CurrencyPacket resultCp;
                        // Levels other than 1 to 3 fall to the default packet.
                        resultCp = curStudent.Level switch
                        {
                            1 => (major.reward1Low * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor),
                            2 => (major.reward2Low * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor),
                            3 => (major.rewardLow * Module<GameModeModule>.Instance.GameStartParameter.Preset.ExamRewardFactor),
                            _ => default(CurrencyPacket),
                        };

                        foreach (var value in resultCp.GetValidItems())
                        {
                            var currencyType = value.Item1;
                            var amount = value.Item2;
                            rewards.TryGetValue(currencyType, out var currentAmount);
                            rewards[currencyType] = currentAmount + amount;
                        }
                    }
                }
            }

            foreach (var kvp in rewards)
            {
                kvp.Deconstruct(out var key, out var value);
                var type = key;
                var amount = value;

                var currencyPacket = Module<GameLoopSpeedModule>.Instance.Config.ExamRewardMul.GetConfig(Module<GameModeModule>.Instance.GameStartParameter.gameLoopSpeed);

                // Example: a total of 7 with RewardFactor 1.5 and a type multiplier of 1 gives
                // 10.5, which CeilToInt rounds up to 11.
                var finalAmount = Mathf.CeilToInt(amount * Module<GameLoopSpeedModule>.Instance.RewardFactor * currencyPacket.Get(type));

                // Rewards are stored on the result here and credited later by
                // GiveExamContribution.
                schoolExamResult.ContributionRewards.Add(new ExamContributionReward("", type, 0, finalAmount));
            }

            foreach (var student in schoolExamResult.AttendedStudents)
            {
                if (student.CharacterInfo.IsSpecial)
                {
                    if ((student.Job as Student)?.Level != 3)
                    {
                        continue;
                    }

                    var sc = Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacterByAssetID(student.Id);
                    if (sc)
                    {
                        var studentConfig = sc.CharacterConfig.Profession as StudentConfig;
                        if (studentConfig != null)
                        {
                            Module<MissionModule>.Instance.OpenGraphMission(studentConfig.GraduateMissionID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Grades every class of the grade into a pooled list. A grade with no classes yields an
        /// empty result with zero progress.
        /// </summary>
        GradeExamResult CalculateGradeExamResult(int grade)
        {
            using var classExamResultsScope = CollectionPool.GetCollectionScope(out List<ClassExamResult> classExamResults);
            if (Module<OrganizationModule>.Instance.ClassSubModule.TryGetGradeClasses(grade, out var classes))
            {
                int count = classes.Count;
                classExamResults.ExpansionCapacity(count);
                for (int i = 0; i < count; i++)
                {
                    Class curClass = classes[i];
                    ClassExamResult classExamResult = CalculateClassExamResult(curClass);
                    classExamResults.Add(classExamResult);
                }
            }
            return CalculateGradeExamResult(grade, classExamResults);
        }

        /// <summary>
        /// Concatenates the class buckets and averages MajorProgress over classes. Example: class
        /// averages 0.4 and 0.8 give 0.6.
        /// </summary>
        GradeExamResult CalculateGradeExamResult(int grade, List<ClassExamResult> classExamResults)
        {
            GradeExamResult gradeExamResult = new GradeExamResult(grade);
            foreach (var item in classExamResults)
            {
                gradeExamResult.CategoryValue += item.CategoryValue;
                gradeExamResult.FailResults.AddRange(item.FailResults);
                gradeExamResult.PassedResults.AddRange(item.PassedResults);
                gradeExamResult.PerfectResults.AddRange(item.PerfectResults);
                gradeExamResult.FailDotSixResults.AddRange(item.FailDotSixResults);
                gradeExamResult.MajorProgress += item.MajorProgress;
            }

            if (classExamResults.Count > 0)
            {
                gradeExamResult.MajorProgress /= classExamResults.Count;
            }

            return gradeExamResult;
        }

        /// <summary>
        /// Only characters with the Student job are graded. The pooled list is released when the
        /// scope ends, after the class result has copied what it needs.
        /// </summary>
        public ClassExamResult CalculateClassExamResult(Class curClass)
        {
            using var studentResults = CollectionPool.GetCollectionScope<List<StudentExamResult>>();
            foreach (var student in curClass.GetAllStudents())
            {
                if (student.Job is Student)
                {
                    StudentExamResult studentExamResult = CalculateStudentExamResult(student);
                    studentResults.Collection.Add(studentExamResult);
                }
            }

            return CalculateClassExamResult(curClass, studentResults.Collection);
        }

        /// <summary>
        /// Sorts the students into buckets and averages their MajorProgress. It also writes the
        /// result onto the class, which previews do as well.
        /// </summary>
        ClassExamResult CalculateClassExamResult(Class curClass, List<StudentExamResult> studentExamResults)
        {
            ClassExamResult classExamResult = new ClassExamResult(curClass);
            foreach (var item in studentExamResults)
            {
                classExamResult.CategoryValue += item.CategoryValue;
                classExamResult.MajorProgress += item.MajorProgress;

                if (item.IsPass)
                {
                    classExamResult.PassedResults.Add(item);
                    if (item.IsPerfect)
                    {
                        classExamResult.PerfectResults.Add(item);
                    }
                }
                else
                {
                    classExamResult.FailResults.Add(item);
                    if (item.IsPassDotSix)
                    {
                        classExamResult.FailDotSixResults.Add(item);
                    }
                }
            }

            if (studentExamResults.Count > 0)
            {
                classExamResult.MajorProgress /= studentExamResults.Count;
            }

            curClass.SetexaminationResult(classExamResult);

            return classExamResult;
        }

        /// <summary>
        /// The character's job must be Student, because student fields are used without a check. A
        /// result passes when every category with a non-zero requirement meets it, and is perfect
        /// when it also has major progress of at least 1. dontSetResualt keeps the result off the
        /// student, for example when grading against overwrideMajor.
        /// </summary>
        public StudentExamResult CalculateStudentExamResult(CharacterEntity currentStudent, TargetMajorItem overwrideMajor = null, bool dontSetResualt = false)
        {
            Student student = currentStudent.CharacterInfo.Job as Student;
            StudentExamResult studentExamResult = new StudentExamResult(currentStudent, student?.OwnerClass?.Id ?? 0);
            var major = student.TargetMajor;
            if (overwrideMajor != null)
            {
                major = overwrideMajor;
            }

            bool isPass = true;
            for (int i = 0; i < 4; i++)
            {
                var categoryType = (CategoryType)i;
                // Requirements scale by the next smooth level divided by 3. Example: a next level
                // of 1.5 halves every requirement.
                var levelMul = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level) / 3f;
                var requirement = major.FinalrequirementStruct.GetValueFromType(categoryType) * levelMul;
                // Zero-requirement categories are skipped, so their value is never recorded and
                // does not count toward the 60 % total.
                if (requirement == 0)
                {
                    continue;
                }
                var progress = student.SecondProperty.GetValueFromType(categoryType);
                studentExamResult.CategoryValue.Set(categoryType, progress);
                isPass &= progress >= requirement;
            }

            studentExamResult.MajorProgress = student.GetCurrentMajorProgress();
            if (isPass)
            {
                studentExamResult.IsPerfect = studentExamResult.MajorProgress >= 1f;
            }
            studentExamResult.IsPass = isPass;

            {
                float levelMul = Module<GameLoopSpeedModule>.Instance.GetNextSmoothLevel(student.Level);
                float fullRequirement = major.FinalrequirementStruct.Total * (levelMul / 3f);
                // Example: requirements of 30 and 60 at half scale need 15 and 30. Progress of 20
                // and 25 fails, but 45 is at least 0.6 × 45 = 27, so the 60 % tier applies.
                studentExamResult.IsPassDotSix = studentExamResult.CategoryValue.Total >= fullRequirement * 0.6f;

                // Score tiers are checked from best to worst; each multiplies its factor by the
                // curve at the major's difficulty and truncates to int.
                if (studentExamResult.IsPerfect)
                {
                    studentExamResult.SchoolScore = (int)(examinationModuleConfig.PerfectScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(major.difficulty));
                }
                else if (studentExamResult.IsPass)
                {
                    studentExamResult.SchoolScore = (int)(examinationModuleConfig.PassScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(major.difficulty));
                }
                else if (studentExamResult.IsPassDotSix)
                {
                    studentExamResult.SchoolScore = (int)(examinationModuleConfig.PassDotSixScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(major.difficulty));
                }
                else
                {
                    studentExamResult.SchoolScore = (int)(examinationModuleConfig.badScoreFactor * examinationModuleConfig.ExamScoreMajorFactorCurve.Evaluate(major.difficulty));
                }

                studentExamResult.ExamScore = student.GetCurrentMajorProgress().PercentNoSignInt();

                if (dontSetResualt == false)
                {
                    student.SetexaminationResult(studentExamResult);
                }


                return studentExamResult;
            }
        }

        /// <summary>
        /// A new archive keeps the defaults. A null or empty record array leaves the history empty
        /// after the Clear.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
                return;

            var data = archiveContext.GetData<ExaminationModuleArchiveData>();

            ExamCount = data.ExamCount;

            ExamResultRecords.Clear();
            if (data.ExamResults != null && data.ExamResults.Length > 0)
            {
                ExamResultRecords.AddRange(data.ExamResults);
            }

            NormalGraduateCount = data.NormalGraduateCount;
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<ExaminationModuleArchiveData>();
            // The history is copied into a new array, so later additions do not change the saved
            // data.
            data.ExamResults = ExamResultRecords.ToArray();

            data.ExamCount = ExamCount;
            data.NormalGraduateCount = NormalGraduateCount;
        }

        /// <summary>
        /// The preview is not saved, so it is rebuilt once loading completes.
        /// </summary>
        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            RefreshPerformance();
        }
    }
}
