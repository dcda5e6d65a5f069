/*
 * Implements a mission condition node that completes the first time one chosen kind of game event
 * happens. The `type` field selects the event source. `OnStart` subscribes a handler to that
 * source, and a few cases complete at once when the game state already satisfies the condition.
 * Handlers either call `Complete` directly or first filter the event arguments. `Complete` sets
 * `CurrentValue` to 1 and reruns the base `CheckCondition`. `OnEnd` removes the handler chosen by
 * the same switch on `type`, so `type` must not change between `OnStart` and `OnEnd`, or a
 * different handler is removed than the one added.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ChallengeNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.LoansNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.CourseNs;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using XNode;
using ProjectSchoolNs.WorldNs.FacilityNs;

namespace Zennerix.MissionSystem
{
    [NodeWidth(500)]
    public class MissionCondition_SomethingHappenFirstTime : ConditionNode
    {

        /// <summary>
        /// Optional organization filter used by StressOverflow, StressCrash and CourseBlocking.
        /// When it is null, any organization matches; otherwise only events whose organization
        /// `TemplateId` equals this `Id` complete the node.
        /// </summary>
        public Organization templete;

        /// <summary>
        /// Read by both `OnStart` and `OnEnd`, so the handler added and the handler removed are
        /// picked by the same value. Unity stores this public enum field by its numeric value.
        /// </summary>
        public SomethingType type;
        /// <summary>
        /// Every type returns an empty mission text.
        /// </summary>
        protected override string OnGetMissionText()
        {
            return "";
        }

        /// <summary>
        /// The base start runs first. Then each case wires its event source: one event for most
        /// types, two for Student1 to Student3 and GraduateWeek, and none for StudentBagItem.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            switch (type)
            {

                case SomethingType.StressOverflow:
                    // StressOverflow and StressCrash share `CheckStress`, which applies the
                    // `templete` filter before completing.
                    Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressOverflow += CheckStress;
                    break;
                case SomethingType.StressCrash:
                    Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressCrash += CheckStress;
                    break;
                case SomethingType.bully:
                    Module<EventCircleModule>.Instance.OnBullyListChanged += Complete;
                    break;
                case SomethingType.FireStart:
                    Module<DisasterModule>.Instance.FireModule.OnNewFireHappened += Complete;
                    break;
                case SomethingType.FireEnd:
                    Module<DisasterModule>.Instance.FireModule.OnFireEnd += Complete;
                    break;
                case SomethingType.EarthquakeStart:
                    Module<DisasterModule>.Instance.EarthquakeModule.OnEarthquakeStart += Complete;
                    break;
                case SomethingType.EarthquakeEnd:

                    // If no earthquake is in progress when the node starts, the end counts as
                    // already reached and no handler is added; otherwise the node waits for
                    // `OnEarthquakeEnd`.
                    if (!(Module<DisasterModule>.Instance.EarthquakeModule.isEarthquaking))
                    {
                        Complete();
                    }
                    else
                    {
                        Module<DisasterModule>.Instance.EarthquakeModule.OnEarthquakeEnd += Complete;
                    }
                    break;
                case SomethingType.CourseBlocking:
                    // This event is reached through the `ClassCourseBrakeNeeded` type rather than
                    // a module instance, and `OnCouresBlock` applies the `templete` filter.
                    ClassCourseBrakeNeeded.OnCouresBlock += OnCouresBlock;
                    break;
                case SomethingType.StudentUpgrade:
                    Module<ExaminationModule>.Instance.OnCharacterUpgrade += Complete;
                    break;
                case SomethingType.StudentGraduate:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentGraduate += Complete;

                    break;

                case SomethingType.StudentFail:
                    // Fires at each exam end; `CheckStudentFail` reads the module's school exam
                    // result instead of event arguments.
                    Module<ExaminationModule>.Instance.OnExamEnd += CheckStudentFail;

                    break;

                case SomethingType.StudentDropout:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentDropoutListChanged += Complete;

                    break;

                case SomethingType.StaffDropout:
                    Module<CharacterModule>.Instance.StaffSubModule.OnStaffDropout += Complete;

                    break;

                case SomethingType.Student1:
                    // Both a student count change and a student upgrade rerun the grid1 check.
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += CheckStudent1;
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentUpgrade += CheckStudent1;

                    break;
                case SomethingType.Student2:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += CheckStudent2;
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentUpgrade += CheckStudent2;

                    // Student2 also checks grid2 right away, so it completes at start if grid2
                    // already has entries; Student1 and Student3 wait for the next event.
                    CheckStudent2();
                    break;
                case SomethingType.Student3:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged += CheckStudent3;
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentUpgrade += CheckStudent3;

                    break;
                case SomethingType.loan:

                    Module<LoansModule>.Instance.OnLoanBorrow += CheckLoan;

                    break;
                case SomethingType.CloseStartRecruitPanel:
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.onCloseStartRecruitPanel += Complete;

                    break;
                case SomethingType.CreateManagerOrganzation:

                    ManagementWidget.OnFirstTimeCreateManagementWidget += Complete;
                    break;
                case SomethingType.Challenge:
                    Module<ChallengeModule>.Instance.OnChallegeCompleted += CheckChallenge;
                    break;

                case SomethingType.GetCertificate:

                    Module<CultivationModule>.Instance.OnStuffCompleteCertification += CheckCertificate;

                    break;
                case SomethingType.Building:

                    Module<MapModule>.Instance.BuildingSubModule.OnStartBuild4Grids += Complete;
                    break;
                case SomethingType.Contribution:

                    // Every currency change passes through `CheckCurrencyChanged`, which skips
                    // gold and zero amounts.
                    Module<SchoolModule>.Instance.OnCurrencyChanged += CheckCurrencyChanged;

                    break;

                case SomethingType.DiscoverStudentSource:

                    Module<DispatchModule>.Instance.onDiscoverAnyStudentSource += Complete;
                    break;
                case SomethingType.NewMajor:


                    // Only recruits whose student source is not the local source complete this
                    // type.
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.onRecruitStudent += CheckNewMajor;
                    break;
                case SomethingType.AfterRecognizeEnemy:

                    // Sending a mail does not complete the node. The handler hooks that mail's
                    // `onAfterRead`, so completion waits until a mail with the expected key is
                    // read.
                    Module<OtherForcesMailModule>.Instance.onMailSent += CheckRecognizeMail;
                    break;
                case SomethingType.AfterKickOutEnemy:
                    Module<OtherForcesMailModule>.Instance.onMailSent += CheckKickOutMail;
                    break;
                case SomethingType.CourseLocked:
                    // If a course slot is already locked, the node completes and returns at once.
                    // `Complete` has already run `CheckCondition`, so skipping the call at the end
                    // of `OnStart` loses nothing.
                    if (Module<LessonModule>.Instance.HasLockCourseSlot())
                    {
                        Complete();
                        return;
                    }

                    Module<LessonModule>.Instance.OnCourseLocked += Complete;
                    break;
                case SomethingType.OrganizationBuildMode:
                    UI_BuildMode_OrganizationModePanel.instance.onPush += Complete;

                    break;
                case SomethingType.UnableToBuildOrganization:
                    Module<OrganizationModule>.Instance.onAnyCannotBuild += Complete;
                    break;
                case SomethingType.StudentSourceNeedSubway:
                    // Unlike DiscoverStudentSource, which completes on any discovery, each
                    // discovered source is passed to `OnDiscoverStudentSource` to test its
                    // commuting type.
                    Module<DispatchModule>.Instance.onDiscoverStudentSource += OnDiscoverStudentSource;

                    break;
                case SomethingType.InvestSubway:
                    // Completes at once if any investment block in `OtherForcesModule` already has
                    // a product above level 0. Otherwise it waits on `InvestmentModule` level
                    // changes; an empty `investmentBlocks` makes `Any` false, so the node
                    // subscribes.
                    if (Module<OtherForcesModule>.Instance.investmentBlocks.Values.Any(b => b.investmentProduct.CurrentLevel > 0))
                    {
                        Complete();
                    }
                    else
                    {
                        Module<InvestmentModule>.Instance.OnLevelChanged += OnInvestLevelChanged;

                    }
                    break;
                case SomethingType.NeedRescue:
                    Module<DisasterModule>.Instance.onNeedRescue += Complete;
                    break;
                case SomethingType.GraduateWeek:
                    // Both day start and day end re-evaluate the week threshold in
                    // `CheckGraduateWeek`.
                    Module<TimeModule>.Instance.OnGameDayStart += CheckGraduateWeek;
                    Module<TimeModule>.Instance.OnGameDayEnd += CheckGraduateWeek;
                    break;

            }
            // Runs the base check once wiring is done; for StudentBagItem, which has no case
            // above, this is all `OnStart` adds beyond the base start.
            CheckCondition();
        }

        /// <summary>
        /// Gold changes and zero amounts are ignored. `Count` is only tested against zero, so a
        /// negative change in another currency also completes the node.
        /// </summary>
        private void CheckCurrencyChanged(CurrencyType currencyType, int Count, MoneyUseType useType)
        {
            if (currencyType == CurrencyType.Gold) return;
            if (Count == 0) return;
            Complete();
        }

        /// <summary>
        /// Any borrowed loan completes the node; the plan info is not inspected.
        /// </summary>
        private void CheckLoan(LoansPlanInfo obj)
        {
            Complete();
        }

        private void CheckStudentFail()
        {
            // The null test guards the `FailCount` read. A result with zero failures leaves the
            // node waiting for the next exam end.
            if (Module<ExaminationModule>.Instance.SchoolExamResult != null && Module<ExaminationModule>.Instance.SchoolExamResult.FailCount > 0)
            {
                Complete();
            }
        }

        private void OnCouresBlock(Organization obj)
        {
            // A null `templete` matches every blocked organization; otherwise the organization's
            // `TemplateId` must equal `templete.Id`.
            if (templete == null || templete.Id == obj.TemplateId)
            {
                Complete();
            }
        }

        private void CheckStress(Organization obj)
        {
            if (templete == null || templete.Id == obj.TemplateId)
            {
                Complete();
            }
        }

        /// <summary>
        /// Mirrors `OnStart` case by case and removes the handler added for `type`. For
        /// EarthquakeEnd, CourseLocked and InvestSubway the handler may never have been added;
        /// removing a delegate that was never added leaves a plain C# event unchanged.
        /// </summary>
        protected override void OnEnd()
        {
            base.OnEnd();
            switch (type)
            {
                case SomethingType.StressOverflow:
                    Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressOverflow -= CheckStress;
                    break;
                case SomethingType.StressCrash:
                    Module<OrganizationModule>.Instance.OrganizationStressSubModule.OnStressCrash -= CheckStress;
                    break;
                case SomethingType.bully:
                    Module<EventCircleModule>.Instance.OnBullyListChanged -= Complete;
                    break;
                case SomethingType.FireStart:
                    Module<DisasterModule>.Instance.FireModule.OnNewFireHappened -= Complete;
                    break;
                case SomethingType.FireEnd:
                    Module<DisasterModule>.Instance.FireModule.OnFireEnd -= Complete;
                    break;
                case SomethingType.EarthquakeStart:
                    Module<DisasterModule>.Instance.EarthquakeModule.OnEarthquakeStart -= Complete;
                    break;
                case SomethingType.EarthquakeEnd:
                    Module<DisasterModule>.Instance.EarthquakeModule.OnEarthquakeEnd -= Complete;
                    break;
                case SomethingType.CourseBlocking:
                    ClassCourseBrakeNeeded.OnCouresBlock -= OnCouresBlock;
                    break;

                case SomethingType.StudentUpgrade:
                    Module<ExaminationModule>.Instance.OnCharacterUpgrade -= Complete;
                    break;
                case SomethingType.StudentGraduate:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentGraduate -= Complete;

                    break;

                case SomethingType.StudentFail:
                    Module<ExaminationModule>.Instance.OnExamEnd -= CheckStudentFail;
                    break;

                case SomethingType.StudentDropout:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentDropoutListChanged -= Complete;
                    break;

                case SomethingType.StaffDropout:
                    Module<CharacterModule>.Instance.StaffSubModule.OnStaffDropout -= Complete;

                    break;

                case SomethingType.Student1:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= CheckStudent1;
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentUpgrade -= CheckStudent1;
                    break;
                case SomethingType.Student2:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= CheckStudent2;
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentUpgrade -= CheckStudent2;

                    break;
                case SomethingType.Student3:
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentCountChanged -= CheckStudent3;
                    Module<CharacterModule>.Instance.StudentSubModule.OnStudentUpgrade -= CheckStudent3;
                    break;

                case SomethingType.loan:

                    Module<LoansModule>.Instance.OnLoanBorrow -= CheckLoan;


                    break;
                case SomethingType.CloseStartRecruitPanel:
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.onCloseStartRecruitPanel -= Complete;

                    break;
                case SomethingType.CreateManagerOrganzation:
                    ManagementWidget.OnFirstTimeCreateManagementWidget -= Complete;
                    break;
                case SomethingType.Challenge:
                    Module<ChallengeModule>.Instance.OnChallegeCompleted -= CheckChallenge;
                    break;
                case SomethingType.GetCertificate:
                    Module<CultivationModule>.Instance.OnStuffCompleteCertification -= CheckCertificate;
                    break;
                case SomethingType.Building:
                    Module<MapModule>.Instance.BuildingSubModule.OnStartBuild4Grids -= Complete;
                    break;
                case SomethingType.Contribution:
                    Module<SchoolModule>.Instance.OnCurrencyChanged -= CheckCurrencyChanged;

                    break;

                case SomethingType.DiscoverStudentSource:

                    Module<DispatchModule>.Instance.onDiscoverAnyStudentSource -= Complete;
                    break;
                case SomethingType.NewMajor:


                    Module<CharacterModule>.Instance.StudentRecruitSubModule.onRecruitStudent -= CheckNewMajor;
                    break;
                case SomethingType.AfterRecognizeEnemy:

                    Module<OtherForcesMailModule>.Instance.onMailSent -= CheckRecognizeMail;
                    break;
                case SomethingType.AfterKickOutEnemy:
                    Module<OtherForcesMailModule>.Instance.onMailSent -= CheckKickOutMail;
                    break;
                case SomethingType.CourseLocked:
                    Module<LessonModule>.Instance.OnCourseLocked -= Complete;
                    break;
                case SomethingType.OrganizationBuildMode:
                    UI_BuildMode_OrganizationModePanel.instance.onPush -= Complete;

                    break;
                case SomethingType.UnableToBuildOrganization:
                    Module<OrganizationModule>.Instance.onAnyCannotBuild -= Complete;
                    break;
                case SomethingType.StudentSourceNeedSubway:
                    Module<DispatchModule>.Instance.onDiscoverStudentSource -= OnDiscoverStudentSource;
                    break;
                case SomethingType.InvestSubway:
                    Module<InvestmentModule>.Instance.OnLevelChanged -= OnInvestLevelChanged;
                    break;
                case SomethingType.NeedRescue:
                    Module<DisasterModule>.Instance.onNeedRescue -= Complete;
                    break;
                case SomethingType.GraduateWeek:
                    Module<TimeModule>.Instance.OnGameDayStart -= CheckGraduateWeek;
                    Module<TimeModule>.Instance.OnGameDayEnd -= CheckGraduateWeek;
                    break;
                // StudentBagItem added no subscription in `OnStart`, so there is nothing to
                // remove.
                case SomethingType.StudentBagItem:
                    break;
            }
        }
        protected override void OnReleaseNode()
        {
            base.OnReleaseNode();
            // Releasing the node ends it through the base `End`, after the base release has run.
            End();
        }
        /// <summary>
        /// Completes as soon as grid1 holds at least one entry, whichever of the two subscribed
        /// events triggered the check; grid2 and grid3 follow the same rule below.
        /// </summary>
        private void CheckStudent1()
        {
            if (Module<CharacterModule>.Instance.StudentSubModule.grid1.Count > 0)
            {
                Complete();
            }

        }

        private void CheckStudent2()
        {
            if (Module<CharacterModule>.Instance.StudentSubModule.grid2.Count > 0)
            {
                Complete();
            }

        }
        private void CheckStudent3()
        {
            if (Module<CharacterModule>.Instance.StudentSubModule.grid3.Count > 0)
            {
                Complete();
            }

        }
        private void CheckChallenge(ChallengeInfo a)
        {
            Complete();
        }



        private void CheckCertificate(Staff _1, CertificateItem _2)
        {
            Complete();
        }
        /// <summary>
        /// The single completion path for every type: progress is set to 1 and re-evaluated through
        /// the base `CheckCondition`. Repeated calls set the same value again.
        /// </summary>
        void Complete()
        {
            CurrentValue = 1;

            CheckCondition();
        }

        private void CheckNewMajor(Student student)
        {

            // Completes when the recruit's source is not the module's local student source.
            if (student.studentSource != Module<StudentSourcesModule>.Instance.localStudentSource)
            {
                Complete();
            }
        }


        private void CheckRecognizeMail(FriendlySchoolMail mail, string key)
        {
            // A read callback is attached to every sent mail. The key comparison runs only when
            // that mail is read, and only the fixed key written here completes the node.
            mail.onAfterRead += () =>
            {

                if (key == "相识文案")
                {
                    Complete();
                }
            };
        }
        private void CheckKickOutMail(FriendlySchoolMail mail, string key)
        {
            mail.onAfterRead += () =>
            {

                // Same pattern as `CheckRecognizeMail`, with a different fixed key.
                if (key == "争夺生源_竞争宣言_失败")
                {
                    Complete();
                }
            };

        }

        private void OnDiscoverStudentSource(StudentSourceInstance studentSource)
        {
            // Completes only when the discovered source's overridden commuting type is Subway.
            if (studentSource.overwrideCommutingType == CharacterSystem.CommutingType.Subway)
            {
                Complete();
            }
        }
        private void OnInvestLevelChanged(InvestmentProduct arg1, int arg2)
        {
            // Completes when the int argument is above 0; the product argument is not checked.
            if (arg2 > 0)
            {
                Complete();
            }
        }
        private void CheckGraduateWeek(int day)
        {
            // The `day` argument is ignored, and the threshold comes from `LoopWeek`.
            int loopWeek = Module<GameLoopSpeedModule>.Instance.LoopWeek;

            // Adding 1 makes the current day count from 1.
            int currentDay = Module<TimeModule>.Instance.TotalDay + 1;
            // Example: with LoopWeek 4, gateDay is (3*4-1)*7-1 = 76, so the node completes once
            // TotalDay reaches 75.
            int gateDay = (3 * loopWeek - 1) * 7 - 1;
            if (currentDay >= gateDay)
            {
                Complete();
            }
        }

        /// <summary>
        /// The numbers are explicit and not in declaration order (FireEnd is 23, after
        /// EarthquakeEnd at 22). Since the serialized `type` field stores these numbers, existing
        /// values must keep their numbers.
        /// </summary>
        public enum SomethingType
        {
            StressOverflow = 0,
            StressCrash = 1,
            bully = 2,
            FireStart = 3,
            CourseBlocking = 4,
            StudentUpgrade = 5,
            StudentGraduate = 6,
            StudentDropout = 7,
            StudentFail = 8,
            StaffDropout = 9,
            StudentBagItem = 10,
            Student1 = 11,
            Student2 = 12,
            Student3 = 13,
            loan = 14,
            CloseStartRecruitPanel = 15,
            CreateManagerOrganzation = 16,
            Challenge = 17,
            GetCertificate = 18,
            Building = 19,
            Contribution = 20,
            EarthquakeStart = 21,
            EarthquakeEnd = 22,
            FireEnd = 23,
            DiscoverStudentSource = 24,
            NewMajor = 25,
            AfterRecognizeEnemy = 26,
            AfterKickOutEnemy = 27,
            CourseLocked = 28,
            OrganizationBuildMode = 29,
            UnableToBuildOrganization = 30,
            StudentSourceNeedSubway = 31,
            InvestSubway = 32,
            NeedRescue = 33,
            GraduateWeek = 34,
        }
    }
}
