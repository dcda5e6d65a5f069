/*
 * Runs daily life for all staff: it drives the base staff schedule each real-time second, charges
 * salaries at each game day's end, keeps salary discounts and pending salary-level edits, and
 * handles resignations. An attendance login puts each non-president Staff in the pay list and
 * regenerates its custom properties; OnGameDayEnd sums GetSalary over that list, clears it and
 * deducts the total. Discounts are stored per reason and folded into one ValueModifier that is
 * rebuilt on each change. DropOutStaff only queues an entity, and the next OnUpdate relieves it,
 * fines the school, shows a message and sends it home. StaffModifySalaryState holds one entity's
 * pending salary level until Apply writes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class StaffSubModule : CharacterSubModule, IAttendanceCharacterSubModule, IUpdatable
    {
        /// <summary>
        /// 老师薪水折扣
        /// </summary>
        public readonly Dictionary<string, float> StaffSalaryDiscountAddedList = new Dictionary<string, float>();

        public readonly Property<float> globalSalaryFactor = new Property<float>() {RawValue = 1};
        public readonly NestedFloatPropertyModifier globalManagementModifier = new();
        /// <summary>
        /// Created in OnStart and replaced by a new object on every discount change, so read the
        /// field each time rather than keeping a reference.
        /// </summary>
        public ValueModifier StaffSalaryDiscount;

        /// <summary>
        /// Built in OnLoad from the common config; Tick needs it to exist.
        /// </summary>
        public ScheduleInstance StaffScheduleBase { get; private set; }

        /// <summary>
        /// Staff to be paid at the coming day end; filled on attendance login and emptied by
        /// OnGameDayEnd.
        /// </summary>
        private readonly HashSet<CharacterEntity> paySalaryStaffList = new();
        /// <summary>
        /// Every staff entity passed to OnAddStaff; the schedule is evaluated against this group.
        /// </summary>
        public readonly CharacterGroup allStaffList = new CharacterGroup();


        /// <summary>
        /// Rounds salary times the current discount result to the nearest int, e.g. 1000 × 0.85 =
        /// 850 and 333 × 0.85 = 283.05 → 283. Needs OnStart to have created the modifier.
        /// </summary>
        public int GetSalary(Staff staff)
        {
            return Mathf.RoundToInt(staff.Salary * StaffSalaryDiscount.ResultWithoutDeltaTime);
        }

        protected override void OnStart()
        {
            base.OnStart();
            StaffSalaryDiscount = new ValueModifier(true);
            // Base value 1.0, so a salary with no discounts is paid in full.
            StaffSalaryDiscount.Init(1.0f, -1);
            // Both subscriptions are removed in OnStop, and the two must stay paired.
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);
            Module<TimeModule>.Instance.OnGameDayEnd += OnGameDayEnd;
        }

        protected override void OnLoad()
        {
            base.OnLoad();
            var commonConfig = GetConfig<CommonModuleConfig>();
            StaffScheduleBase = new ScheduleInstance(commonConfig.StaffScheduleBase);
        }

        protected override void OnStop()
        {
            base.OnStop();

            Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
            Module<TimeModule>.Instance.OnGameDayEnd -= OnGameDayEnd;
        }


        public void OnAddStaff(CharacterEntity obj)
        {
            allStaffList.Add(obj);
        }

        public void OnRemoveStaff(CharacterEntity obj)
        {
            allStaffList.Remove(obj);
        }

        /// <summary>
        /// A repeated reason overwrites its earlier value; the modifier is then rebuilt from base
        /// 1.0 with one addition term per reason, so each reason counts once.
        /// </summary>
        public void AddSalaryDiscount(string reason, float teacherSalaryDiscountAdded)
        {
            StaffSalaryDiscountAddedList[reason] = teacherSalaryDiscountAdded;
            StaffSalaryDiscount = new ValueModifier(true);
            StaffSalaryDiscount.Init(1.0f, -1);
            foreach (var i in StaffSalaryDiscountAddedList)
            {
                var history = StaffSalaryDiscount.AppendAdditionTerm(i.Value);
                // Tags the term with its reason; a null term is skipped.
                history?.AddHistory(i.Key, "");
            }
        }

        public void RemoveSalaryDiscount(string reason)
        {
            // An unknown reason changes nothing and the current modifier is kept.
            if (StaffSalaryDiscountAddedList.Remove(reason))
            {
                StaffSalaryDiscount = new ValueModifier(true);
                StaffSalaryDiscount.Init(1.0f, -1);
                foreach (var i in StaffSalaryDiscountAddedList)
                {
                    StaffSalaryDiscount.AppendAdditionTerm(i.Value)?.AddHistory(i.Key, "");
                }
            }
        }

        private void OnRealTimeSecondChanged(int pre, int cur)
        {
            Tick(cur);
        }

        private void Tick(int tick)
        {

            // While Module<OrganizationModule>.Instance.ScheduleOverWrider is set, the base staff
            // schedule does not run at all.
            if (Module<OrganizationModule>.Instance.ScheduleOverWrider == null)
            {
           
                StaffScheduleBase.EvaluateEvent(tick);
                StaffScheduleBase.EvaluateScheduleFromOrganization(tick, allStaffList, null);
            }
        }


        /// <summary>
        /// Pays only staff who logged in since the last day end; e.g. two attendees at 850 and 600
        /// cost 1450. Invalid entities and non-Staff jobs add nothing.
        /// </summary>
        private void OnGameDayEnd(int day)
        {
            var totalSalary = 0;

            foreach (var characterEntity in paySalaryStaffList)
            {
                if (Owner.IsValidCharacter(characterEntity))
                {
                    if (characterEntity.Job is Staff staff)
                    {
                        totalSalary += Owner.StaffSubModule.GetSalary(staff);
                    }
                }
            }

            // Emptied so the next day starts fresh; the deduction is made even when the total is
            // 0.
            paySalaryStaffList.Clear();
            Module<SchoolModule>.Instance.AddMoney(-totalSalary, MoneyUseType.Salary);
        }

        /// <summary>
        /// Raised when any entity's pending salary state flips, and once more after a batch apply.
        /// </summary>
        public event Action OnModifySalaryChanged;
        /// <summary>
        /// Raised per entity with the old and new salary level after a change is applied.
        /// </summary>
        public event Action<CharacterEntity, int, int> OnStaffModifySalaryChanged;

        /// <summary>
        /// True while any entity has a pending level that differs from its baseline.
        /// </summary>
        public bool HasTeacherModifySalary
        {
            get { return staffModifySalaryStates.Values.Any(t => t.IsModify); }
        }

        /// <summary>
        /// Drops all pending states without applying them; the next GetTeacherModifySalary call
        /// starts again from the staff's current level.
        /// </summary>
        public void ClearTeacherModifySalaryState()
        {
            staffModifySalaryStates.Clear();
        }

        Dictionary<CharacterEntity, StaffModifySalaryState> staffModifySalaryStates =
            new Dictionary<CharacterEntity, StaffModifySalaryState>();

        /// <summary>
        /// Creates one state per entity on first request and caches it, wiring its callbacks to
        /// this module's events.
        /// </summary>
        public StaffModifySalaryState GetTeacherModifySalary(CharacterEntity characterEntity)
        {
            if (staffModifySalaryStates.TryGetValue(characterEntity, out var state))
            {
                return state;
            }

            state = new StaffModifySalaryState(characterEntity);
            state.OnSalaryChangedApply = SalaryLevelChangedApply;
            state.OnStateChanged = StaffModifySalaryChanged;
            staffModifySalaryStates[characterEntity] = state;
            return state;
        }

        public void SalaryLevelChangedApply(CharacterEntity characterEntity, int old, int cur)
        {
            OnStaffModifySalaryChanged?.Invoke(characterEntity, old, cur);
        }

        private void StaffModifySalaryChanged()
        {
            OnModifySalaryChanged?.Invoke();
        }


        /// <summary>
        /// With showConfirmBox the call only opens a dialog and returns, and confirming calls back
        /// in with false. Without it every cached state is applied with no per-entity dialog, then
        /// OnModifySalaryChanged fires once.
        /// </summary>
        public void ApplyTeacherModifySalary(bool showConfirmBox)
        {
            if (showConfirmBox)
            {
                string title = Framework.I18nMgr.GetText("确定调整薪水么？", "确定调整薪水么？");
                string desc = Framework.I18nMgr.GetText("每人每天只能调整一次", "每人每天只能调整一次");

                CommonMessageBox.NewBox(title, desc, "", new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfigPositive(
                        () => { ApplyTeacherModifySalary(false); }
                    ),
                    CommonButton.NewCancelConfig(),
                }, false, null, "CommonMessageBox", false, true, 999f);
                return;
            }

            foreach (var state in staffModifySalaryStates)
            {
                state.Value.Apply(false);
            }

            OnModifySalaryChanged?.Invoke();
        }

        void IAttendanceCharacterSubModule.OnAttendanceLogin(CharacterEntity characterEntity)
        {
            // Logins of non-staff characters are ignored entirely.
            if (characterEntity.Job is not Staff)
            {
                return;
            }

            // The president is not paid but still gets custom properties regenerated below.
            if (characterEntity.Job is not President)
            {
                paySalaryStaffList.Add(characterEntity);
            }
            
            // Regenerated on each login of a staff member.
            CharacterGeneratorConfig.GenStaffCustomProperty(characterEntity);
        }

        void IAttendanceCharacterSubModule.OnAttendanceLogout(CharacterEntity chracater)
        {
        }

        /// <summary>
        /// A set, so queuing the same entity twice before the next update resigns it once.
        /// </summary>
        private readonly HashSet<CharacterEntity> dropOutStaffList = new();
        public event Action OnStaffDropout;

        /// <summary>
        /// Only queues; the resignation is carried out in the next OnUpdate.
        /// </summary>
        public void DropOutStaff(CharacterEntity characterEntity)
        {
            dropOutStaffList.Add(characterEntity);
        }

        void IUpdatable.OnUpdate(float dt)
        {
            if (dropOutStaffList.Count > 0)
            {
                ProcessDropOutStaffs();
            }
        }

        private void ProcessDropOutStaffs()
        {
            using var scope = FrameworkNs.UtilitiesNs.StringUtility.TakeStringBuilderScope(out var stringBuilder);
            // Each queued entity must hold a Staff job, because the cast below does not check.
            foreach (var chracterEntity in dropOutStaffList)
            {
                // The pooled builder is reset per entity so each message box gets only its own
                // text.
                stringBuilder.Length = 0;


                stringBuilder.AppendLine(Framework.I18nMgr.GetFormartText("辞职理由",
                    "{0}终于无法忍受这所学校，愤怒的辞职了\n可能的原因：\n", chracterEntity.CharacterInfo.CharacterName));
                // Lists the reason for each satisfaction modifier whose configured value for the
                // stored value.Item1 is negative; modifiers without a config are skipped.
                foreach (var (id, value) in chracterEntity.CharacterInfo.satisfactionModifyer)
                {
                    if (Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(id,
                            out var satisfacionModifyerConfig))
                    {
                        if (satisfacionModifyerConfig.GetmModifyValue(value.Item1) < 0)
                        {
                            stringBuilder.AppendLine($"   {satisfacionModifyerConfig.GetReason(value.Item1)}");
                        }
                    }
                }

                Staff staff = (Staff) chracterEntity.Job;
                // If there is no main job slot, the null-conditional call does nothing.
                staff.MainJobSlot?.RelieveCharacter(chracterEntity);
                // The fine is three times the base salary with no discount applied: a salary of
                // 500 costs 1500.
                var penalty = staff.Salary * 3;
                Module<SchoolModule>.Instance.AddMoney(-penalty, MoneyUseType.Penalty);
                var richText = TextTable.GlobalTable.GetRichText("T4", $"{penalty}");
                stringBuilder.AppendLine(Framework.I18nMgr.GetFormartText("学校赔偿精神损失费",
                    "学校赔偿精神损失费：{0}", richText));
                CommonMessageBox.NewBox(Framework.I18nMgr.GetText("教师辞职"),
                    stringBuilder.ToString(), "removeIcon",
                    new[] {CommonButton.NewConfirmConfig()}
                );


                // Star characters are told of the resignation before the logout below.
                Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterLeave(chracterEntity,
                    StarCharacterSubModule.LeaveReason.resign);

                // The staff member signs out (so he does not quit again on the way) and walks home; he leaves the roster
                // once his way home ends.
                Owner.AttendanceLogout(chracterEntity);
                chracterEntity.AddBehaviourGroupByName("回家").OnBehaviourFinish += () => Owner.RemoveCharacterInstance(chracterEntity);
            }


            // Emptied after the loop; OnStaffDropout fires once per batch, not once per entity.
            dropOutStaffList.Clear();
            OnStaffDropout?.Invoke();
        }
    }

    /// <summary>
    /// Pending salary-level edit for one staff entity: level is the edited value, oldLevel the
    /// baseline read from the staff, and isModify whether the two differ.
    /// </summary>
    public class StaffModifySalaryState
    {
        public Action OnStateChanged;
        public Action<CharacterEntity, int, int> OnSalaryChangedApply;
        public CharacterEntity CharacterEntity;
        public Staff staff;
        private bool isModify;
        private int level;
        private int oldLevel;
        /// <summary>
        /// Static, so ticking the "no more" box turns the dialog off for every state for the rest
        /// of the process.
        /// </summary>
        private static bool ShowConfirmBox = true;

        public StaffModifySalaryState(CharacterEntity characterEntity)
        {
            this.CharacterEntity = characterEntity;
            // The entity's job must be Staff, because Reset reads staff right away.
            this.staff = characterEntity.Job as Staff;
            Reset();
        }

        public bool IsModify => isModify;

        public int Level
        {
            get => level;
            set
            {
                if (level == value) return;
                var oldIsModify = isModify;
                level = value;
                isModify = level != oldLevel;
                // OnStateChanged fires only when the modified flag flips: with baseline 2, setting
                // 3 fires, then 4 does not, then 2 fires again.
                if (isModify != oldIsModify)
                {
                    OnStateChanged?.Invoke();
                }
            }
        }

        public void Apply(bool showConfirmBox)
        {
            // The dialog shows only when both the argument and the static toggle allow it;
            // confirming calls ApplySalary.
            if (showConfirmBox && ShowConfirmBox)
            {
                string title = Framework.I18nMgr.GetText("确定调整薪水么？", "确定调整薪水么？");
                string desc = Framework.I18nMgr.GetText("每个职员每天只能调薪一次", "每个职员每天只能调薪一次");

                CommonMessageBox.NewBox(title, desc, "", new CommonButton.CommonButtonConfig[]
                    {
                        CommonButton.NewConfirmConfigPositive(ApplySalary),
                        CommonButton.NewCancelConfig(),
                    }, false, null, "CommonMessageBoxNoMore", false, true, 999f)
                    .SetNoMoreToggleCallback(!ShowConfirmBox, b =>
                    {
                        ShowConfirmBox = !b;
                    });
                return;
            }


            ApplySalary();
        }

        private void ApplySalary()
        {
            // Copied first because Reset overwrites oldLevel and clears isModify.
            var oldLevel = this.oldLevel;
            var isModify = this.IsModify;
            staff.SetSalaryLevel(level);
            // Reset reloads level and baseline from staff.SalaryChangeLevel, so the level passed
            // below is the value the staff now reports.
            Reset();
            // Applying an unchanged level still writes it but raises no events.
            if (isModify)
            {
                OnSalaryChangedApply?.Invoke(CharacterEntity, oldLevel, level);
                OnStateChanged?.Invoke();
            }
        }

        private void Reset()
        {
            oldLevel = this.level = staff.SalaryChangeLevel;
            isModify = false;
        }
    }
}
