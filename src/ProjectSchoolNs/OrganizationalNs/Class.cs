/*
 * Represents a school class: an organization with one dean slot and one multi-member student slot,
 * tied to a grade level (`gridLevel`). It registers itself with the class sub-module, starts
 * lessons from the shared class schedule, assigns seats from its map facility, and keeps exam and
 * performance history. Changing the grade re-indexes the class in the sub-module, drops students
 * of another level, and may assign a new instance number unique within that grade. Instance
 * numbers are picked by `GetNewInstanceNumber` as the lowest free positive number among the other
 * classes of the same grade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using Zennerix.ScheduleSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.EventSystems;
using XNode;

namespace ProjectSchoolNs.OrganizationalNs
{
    [Node.NodeWidth(300)]
    [CreateAssetMenu(fileName = "Class", menuName = "DataTable/Organization/Class")]
    public class Class : Organization
    {
        /// <summary>
        /// Seated at the first teacher seat by `GetSit`; its red point and serialized id sit at
        /// index 0.
        /// </summary>
        public SingleJobSlot ClassDean;
        /// <summary>
        /// Members are restricted to the class grade by `SetSlotCondition`. A member's index in
        /// this slot picks their student seat.
        /// </summary>
        public MutiplyJobSlot ClassMember;

        /// <summary>
        /// Used by `CollectInteractiveSlot` to find student seats, and `teacherSitType` to find
        /// teacher seats, in the map facility.
        /// </summary>
        [SerializeField] private InteractiveSlotSelectorV2 sitType;
        [SerializeField] private InteractiveSlotSelectorV2 teacherSitType;

        public int HomeWorkContentCount;

        public bool CanAutoUpgrade => this.canAutoUpgrade;

        /// <summary>
        /// Indexes the grade icon table directly by `gridLevel`, so the level must be a valid index
        /// into it.
        /// </summary>
        public Sprite gradeIcon => FrameworkNs.Singleton<GameAssetManager>.Instance.SpriteTable.gradeIcons[this.gridLevel];

        /// <summary>
        /// When a custom icon is set it wins; otherwise the grade sprite is shown. Asking to ignore
        /// the custom icon returns `RawIcon` here, but the grade sprite in `GetBigIcon`.
        /// </summary>
        public override Sprite GetIcon(bool ignoreCustomIcon = false)
        {
            if (ignoreCustomIcon)
            {
                return this.RawIcon;
            }

            return this.customSetIcon == null
                ? SpriteTable.GetStudentGradeSprite(this.gridLevel)
                : this.customSetIcon;
        }

        public override Sprite GetBigIcon(bool ignoreCustomIcon = false)
        {
            if (ignoreCustomIcon)
            {
                return SpriteTable.GetStudentGradeSprite(this.gridLevel);
            }

            return this.customSetIcon == null
                ? SpriteTable.GetStudentGradeSprite(this.gridLevel)
                : this.customSetIcon;
        }

        public void SetHomeWorkCount(int count)
        {
            this.HomeWorkContentCount = count;
        }

        /// <summary>
        /// True when any dispatch task refers to this class; false when the dispatch module does
        /// not exist.
        /// </summary>
        public bool isInDispatch
        {
            get
            {
                DispatchModule DispatchModule = Module<DispatchModule>.Instance;
                if (DispatchModule == null)
                {
                    return false;
                }

                return DispatchModule.taskDic.Values.Any(t => t._class == this);
            }
        }

        public override ScheduleInstance Schedule => Module<LessonModule>.Instance.ClassSubjectSchedule;

        #region 智力部分

        /// <summary>
        /// Averages over every member, and a student with no progress for the course counts as 0.
        /// For example, four students with 0.5, 1.0 and two without progress give 1.5 / 4 = 0.375.
        /// </summary>
        public float GetCourseProgress(Course course)
        {
            if (course == null) return 0;

            var Students = this.ClassMember.GetMembers();

            int count = Students.Count;
            if (count <= 0)
            {
                return 0;
            }

            float r = 0;
            for (int i = 0; i < count; i++)
            {
                if (Students[i].TryGetKnowledgeProgress(course.Id, out var progress))
                {
                    r += progress.Progress;
                }
            }

            r /= count;
            return r;
        }

        #endregion


        #region 考试

        /// <summary>
        /// Null when no exam result has been recorded yet.
        /// </summary>
        public ClassExamResult examinationResult => (ClassExamResult)this.examinationResultHistory.lastData?.data;

        /// <summary>
        /// Before recording the new result, the previous latest result is recorded again at the
        /// current total time, and then the new one is stored at that same time.
        /// </summary>
        public void SetexaminationResult(ClassExamResult current)
        {
            if (this.examinationResultHistory.lastData != null)
            {
                this.examinationResultHistory.SetData(Module<TimeModule>.Instance.totalTime,
                    (ClassExamResult)this.examinationResultHistory.lastData.data);
            }

            this.examinationResultHistory.SetData(Module<TimeModule>.Instance.totalTime, current);
        }

        [NonSerialized] [RecourdableStateData]
        public RecourdableStateData<SecondProperty> ExamPrepairProgressHistory;

        [NonSerialized]
        public RecourdableStateData<ClassExamResult> examinationResultHistory =
            new RecourdableStateData<ClassExamResult>(20);
        #endregion

        #region 态度

        [NonSerialized] [RecourdableStateData]
        public RecourdableStateData<SecondProperty> PerformanceHistory;

        public SecondProperty Performance => (SecondProperty)this.PerformanceHistory?.lastData?.data;

        #endregion

        /// <summary>
        /// Grade level, starting at 1. `SetSlotCondition` maps 0 to 3 onto grade conditions, and
        /// `UpgradeGrade` cycles 1, 2, 3 back to 1.
        /// </summary>
        [NonSerialized]
        public int gridLevel = 1;


        [NonSerialized]
        public readonly Property<float> dispatchTimeFactor = new() { RawValue = 1f };

        #region 抽象方法

        /// <summary>
        /// Creates fresh history containers, registers the class with the class sub-module, and
        /// sets a random class icon by name when one is available.
        /// </summary>
        protected override void OnInitOrganization(bool newOrganization)
        {
            base.OnInitOrganization(newOrganization);
            this.PerformanceHistory = new RecourdableStateData<SecondProperty>(20);
            this.ExamPrepairProgressHistory = new RecourdableStateData<SecondProperty>(20);
            this.PerformanceHistory = new RecourdableStateData<SecondProperty>(20);
            Module<OrganizationModule>.Instance.ClassSubModule.AddClass(this);
            var icon = Module<OrganizationModule>.Instance.ClassSubModule.GetRandomIcon();
            if (icon)
            {
                this.SetCustomSetIconName(icon.name);
            }
        }

        /// <summary>
        /// The keys registered here are what `RefreshRedPoints` iterates.
        /// </summary>
        protected override void OnCollectJobSlot()
        {
            this.jobSlotDict["ClassDean"] = this.ClassDean;
            this.jobSlotDict["ClassMember"] = this.ClassMember;
        }

        /// <summary>
        /// For example, grade 2 and instance number 3 give the name followed by " (2-3)".
        /// </summary>
        public string GetLongName()
        {
            return GetName() + string.Format(" ({0}-{1})", this.gridLevel, this.InstanceNumber);
        }

        /// <summary>
        /// A slot with no capacity or at least one member clears its "no member" warning. An empty
        /// slot that has capacity gets a unique warning, keyed by the organization id and the slot
        /// id.
        /// </summary>
        public override void RefreshRedPoints()
        {
            base.RefreshRedPoints();
            foreach (var item in this.jobSlotDict)
            {
                if (item.Value.Capacity <= 0 || item.Value.MemberCount > 0)
                {
                    FrameworkNs.Singleton<RedPointManager>.Instance.ClearAllRedPoint(
                        "Organization.State.{0}.1.NoMember.{1}",
                        this.Id, item.Value.Id);
                }
                else
                {
                    FrameworkNs.Singleton<RedPointManager>.Instance.AddUnqiueRedPointWarning(
                        "Organization.State.{0}.1.NoMember.{1}", this.Id, item.Value.Id);
                }
            }
        }

        #endregion

        #region 作息

        /// <summary>
        /// The slot condition is set before any schedule work. While an archive is loading, the
        /// schedule start waits for the time module's `OnTimeInited`; otherwise it runs at once.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            this.SetSlotCondition();
            if (FrameworkNs.Singleton<GameLoadingManager>.Instance.IsProcessArchive)
            {
                Module<TimeModule>.Instance.OnTimeInited += this.DelayInitSchedule;
            }
            else
            {
                this.InitSchedule();
            }
        }

        private void DelayInitSchedule()
        {
            // Unsubscribing first makes this run once per subscription. Exceptions are logged so
            // they do not escape into the time event.
            Module<TimeModule>.Instance.OnTimeInited -= this.DelayInitSchedule;

            {
                try
                {
                    this.InitSchedule();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Runs only when neither a global nor a class override schedule exists. It refreshes the
        /// class plan, then replays the schedule events at the current day time, so a lesson
        /// already under way is started.
        /// </summary>
        private void InitSchedule()
        {
            if (Module<OrganizationModule>.Instance.ScheduleOverWrider == null && this.OverrideSchedule == null &&
                this.Schedule != null)
            {
                Module<LessonModule>.Instance.RefreshClassPlanImmediately(this, false);
                this.Schedule.ForeachEvent(Module<TimeModule>.Instance.DayTime, this.HandleSchedule);
            }
        }

        private void HandleSchedule(ScheduleBlockEventAsset obj)
        {
            // Only `StartCourse` enter events start a lesson; all other events are ignored here.
            if (obj.EnterEvent is StartCourse startCourse)
            {
                Module<LessonModule>.Instance.StartLesson(this, startCourse.CourseIndex);
            }
        }

        /// <summary>
        /// Builds a single-condition AND group requiring the class grade and makes it the member
        /// slot's static offer condition. A `gridLevel` outside 0 to 3 leaves `grade.condition` at
        /// its default.
        /// </summary>
        private void SetSlotCondition()
        {
            var group = new CharacterConditionGroup();
            var grade = new NeedGrade();
            if (this.gridLevel == 0)
            {
                grade.condition = GradeCondition.lv0;
            }

            if (this.gridLevel == 1)
            {
                grade.condition = GradeCondition.lv1;
            }

            if (this.gridLevel == 2)
            {
                grade.condition = GradeCondition.lv2;
            }

            if (this.gridLevel == 3)
            {
                grade.condition = GradeCondition.lv3;
            }

            group.ConditionCheckType = ConditionCheckType.AND;
            group.characterCondition = new[] { grade };
            this.ClassMember.offerCondition.StaticCondition = group;
        }

        /// <summary>
        /// Any lesson this class is running is stopped when the organization ends.
        /// </summary>
        protected override void OnEnd()
        {
            base.OnEnd();
            Module<LessonModule>.Instance.StopClassLesson(this);
        }

        protected override void OnReleaseOrganization()
        {
            base.OnReleaseOrganization();
            Module<OrganizationModule>.Instance.ClassSubModule.RemoveClass(this);
        }

        #endregion

        #region 交互

        [NonSerialized] public List<InteractiveSlot> StudentSitSlot;
        public List<InteractiveSlot> TeacherSitSlot;

        /// <summary>
        /// Does nothing without a map facility. Otherwise both seat lists are created if needed,
        /// emptied and refilled from the facility, students by `sitType` and teachers by
        /// `teacherSitType`.
        /// </summary>
        public override void CollectInteractiveSlot()
        {
            if (this.MapFacility == null)
            {
                return;
            }

            {
                if (this.StudentSitSlot == null)
                {
                    this.StudentSitSlot = new List<InteractiveSlot>();
                }

                if (this.TeacherSitSlot == null)
                {
                    this.TeacherSitSlot = new List<InteractiveSlot>();
                }

                this.StudentSitSlot.Clear();
                this.TeacherSitSlot.Clear();

                this.MapFacility.FindInteractiveSlot(this.sitType, this.StudentSitSlot);
            }

            {
                if (this.TeacherSitSlot == null)
                {
                    this.TeacherSitSlot = new List<InteractiveSlot>();
                }

                this.TeacherSitSlot.Clear();

                this.MapFacility.FindInteractiveSlot(this.teacherSitType, this.TeacherSitSlot);
            }
        }


        /// <summary>
        /// Expects `CollectInteractiveSlot` to have filled the seat lists. The dean gets the first
        /// teacher seat whose Unity object is still alive. A member gets the student seat at their
        /// own index, so the third member (index 2) gets `StudentSitSlot[2]`. Members beyond the
        /// seat count, and characters in neither slot, get null.
        /// </summary>
        public override InteractiveSlot GetSit(JobSlot jobSlot, CharacterEntity character)
        {
            if (this.ClassDean.Character == character)
            {
                if (this.TeacherSitSlot.Count > 0)
                {
                    foreach (var i in this.TeacherSitSlot)
                    {
                        if (i)
                        {
                            return i;
                        }
                    }
                }

                return null;
            }
            else
            {
                int index = this.ClassMember.Characters.IndexOf(character);
                if (index < 0)
                {
                    return null;
                }
                else
                {
                    if (index < this.StudentSitSlot.Count)
                    {
                        return this.StudentSitSlot[index];
                    }
                }
            }

            return null;
        }

        #endregion

        #region 成员

        public void AddStudent(CharacterEntity curMember)
        {
            this.ClassMember.SetupCharacter(curMember);
        }

        public void RemoveStudent(CharacterEntity curMember)
        {
            this.ClassMember.RelieveCharacter(curMember);
        }

        #endregion

        #region 图标

        /// <summary>
        /// An empty name clears the custom icon and notifies only if one was set. Any other name is
        /// resolved through the class sub-module, and listeners are notified only when the resolved
        /// icon differs from the current one.
        /// </summary>
        public override void SetCustomSetIconName(string iconName)
        {
            this.CustomSetIconName = iconName;
            if (string.IsNullOrEmpty(iconName))
            {
                if (customSetIcon != null)
                {
                    customSetIcon = null;
                    Module<OrganizationModule>.Instance.NotifyOrganizationIconChanged(this);
                }

                return;
            }

            var icon = Module<OrganizationModule>.Instance.ClassSubModule.GetIconByName(iconName);
            if (icon != this.customSetIcon)
            {
                customSetIcon = icon;
                Module<OrganizationModule>.Instance.NotifyOrganizationIconChanged(this);
            }
        }

        #endregion

        #region 序列化

        /// <summary>
        /// Reads slot ids by position: index 0 is the dean and index 1 the members, the order
        /// `OnWriteToPO` writes them in. Missing entries leave the slot ids as they are.
        /// </summary>
        protected override void OnReadFromPO(OrganizationItem_PO organizationPO)
        {
            base.OnReadFromPO(organizationPO);
            if (organizationPO.JobSlotIds.Count > 0)
            {
                SetJobSlotId(this.ClassDean, organizationPO.JobSlotIds[0]);
            }

            if (organizationPO.JobSlotIds.Count > 1)
            {
                SetJobSlotId(this.ClassMember, organizationPO.JobSlotIds[1]);
            }


            this.ClassDean.overridenName = organizationPO.JobSlotOverridenNames.TryGet(0);
            this.ClassMember.overridenName = organizationPO.JobSlotOverridenNames.TryGet(1);
        }

        /// <summary>
        /// The dean is appended before the members, for both ids and overridden names;
        /// `OnReadFromPO` depends on this order.
        /// </summary>
        protected override void OnWriteToPO(OrganizationItem_PO organizationPO)
        {
            base.OnWriteToPO(organizationPO);

            CollectionUtility.ExpansionCapacity(organizationPO.JobSlotIds, 2);
            organizationPO.JobSlotIds.Add(this.ClassDean.Id);
            organizationPO.JobSlotIds.Add(this.ClassMember.Id);
            organizationPO.JobSlotOverridenNames.Add(this.ClassDean.overridenName);
            organizationPO.JobSlotOverridenNames.Add(this.ClassMember.overridenName);
        }

        #endregion


        #region Student

        public List<CharacterEntity> GetAllStudents()
        {
            return this.ClassMember.Characters;
        }

        /// <summary>
        /// Returns the member slot's current `MemberCount`, not its `Capacity`.
        /// </summary>
        public int GetMaxStudentCount()
        {
            return this.ClassMember.MemberCount;
        }

        #endregion

        #region 可变属性

        public bool canAutoUpgrade = true;

        #endregion


        public override void RefreshInstanceName()
        {
            // The number word is looked up by `gridLevel`, which must be a valid index into
            // `numberWords`, and is combined with the instance number through the localized
            // grade/class template.
            var numFormmartText = TextTable.GlobalTable.numberWords[this.gridLevel].GetText();
            this.InstanceName = Framework.I18nMgr.GetFormartText("{0}年级{1}班", "{0}年级{1}班", numFormmartText,
                this.InstanceNumber);
        }

        #region 实例ID

        /// <summary>
        /// Grades run 1, 2, 3 and then wrap back to 1; a level of 0 moves to 1. The instance number
        /// is kept.
        /// </summary>
        public void UpgradeGrade()
        {
            if (this.gridLevel < 3)
            {
                this.SetGrade(this.gridLevel + 1, false);
            }
            else
            {
                this.SetGrade(1, false);
            }
        }

        /// <summary>
        /// If another class in the target grade already uses this instance number, `SetGrade` is
        /// told to pick a new one. The sub-module is then notified that the change was manual.
        /// </summary>
        public void ChangeGrade(int grade)
        {
            if (this.gridLevel == grade)
            {
                return;
            }

            bool set = false;
            if (Module<OrganizationModule>.Instance.ClassSubModule.TryGetGradeClasses(grade, out var res))
            {
                foreach (var c in res)
                {
                    if (c != this && c.InstanceNumber == this.InstanceNumber)
                    {
                        set = true;
                        break;
                    }
                }
            }

            this.SetGrade(grade, set);
            Module<OrganizationModule>.Instance.ClassSubModule.NotifyChangeClassGradeManually(this);
        }

        public void LoadGrade(int grade)
        {
            this.SetGrade(grade, false);
        }

        /// <summary>
        /// The class is taken out of the sub-module before `gridLevel` changes and added back
        /// after, so it ends up listed under the new grade. The members are copied to an array
        /// first because relieving a student changes the member list during the loop.
        /// </summary>
        private void SetGrade(int grade, bool setNewInstanceNumber)
        {
            if (this.gridLevel == grade)
            {
                return;
            }

            Module<OrganizationModule>.Instance.ClassSubModule.RemoveClass(this, false);
            this.gridLevel = grade;
            Module<OrganizationModule>.Instance.ClassSubModule.AddClass(this, false);

            foreach (var m in this.ClassMember.GetMembers().ToArray())
            {
                // Only students whose own level differs from the new grade are removed; members
                // whose job is not `Student` stay.
                if (m.Job is Student student && student.Level != grade)
                {
                    this.ClassMember.RelieveCharacter(m);
                }
            }

            if (setNewInstanceNumber)
            {
                this.SetNewInstanceNumber();
            }
            else
            {
                this.RefreshInstanceName();
            }

            this.SetSlotCondition();
            if (this.MapFacility != null)
            {
                this.MapFacility.RefreshFacilityData();
            }

            // A class showing the grade sprite has a new icon now, so listeners are told; a custom
            // icon is unaffected.
            if (!this.customSetIcon)
            {
                Module<OrganizationModule>.Instance.NotifyOrganizationIconChanged(this);
            }
        }

        public override void SetNewInstanceNumber()
        {
            var instanceNumber = GetNewInstanceNumber(this.TemplateId, this, this.gridLevel, this.InstanceNumber);
            this.SetInstanceNumber(instanceNumber);
        }

        /// <summary>
        /// Returns `curInstanceNumber` when it is positive and not used by another class of the
        /// grade. Otherwise it returns the lowest free number from 1 upward. For example, with
        /// others at 1, 2 and 4 and a current number of 2, the search runs up to 5 and returns 3. A
        /// grade with no entry in the sub-module gives 1.
        /// </summary>
        public static ulong GetNewInstanceNumber(long templateId, Class ignoreClass, int grade,
            ulong curInstanceNumber)
        {
            if (!Module<OrganizationModule>.Instance.ClassSubModule.TryGetGradeClasses(grade, out var classes))
            {
                return 1uL;
            }

            ulong maxInstanceNumber = 0;
            // The pooled set is returned to the pool when the using block exits, including on the
            // early returns.
            using (CollectionPool.GetHashSetScope(out HashSet<ulong> instanceNumberMap))
            {
                // 找到所有实体
                foreach (var c in classes)
                {
                    if (c == ignoreClass)
                    {
                        continue;
                    }

                    instanceNumberMap.Add(c.InstanceNumber);
                    if (c.InstanceNumber > maxInstanceNumber)
                    {
                        maxInstanceNumber = c.InstanceNumber;
                    }
                }

                //如果指定了实例ID，而且指定的实例ID没有被使用，则使用指定的实例ID
                if (curInstanceNumber > 0 && !instanceNumberMap.Contains(curInstanceNumber))
                {
                    return curInstanceNumber;
                }

                // 分配
                if (maxInstanceNumber == 0)
                {
                    maxInstanceNumber = 1;
                }

                // The search bound is one past the largest used number, which cannot be in the
                // set, so the loop always finds a number.
                maxInstanceNumber++;
                for (ulong i = 1; i <= maxInstanceNumber; i++)
                {
                    if (!instanceNumberMap.Contains(i))
                    {
                        return i;
                    }
                }

                return 1;
            }
        }

        #endregion
    }
}
