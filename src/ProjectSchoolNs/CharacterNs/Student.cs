/*
 * Student state for the school game: grade level, fees, club data, praise and punishment counts,
 * exam result and per-course knowledge. Every knowledge gain is stored as a SubjectProgress in the
 * Knowledge dictionary, keyed by course id. SyncSecondProperty then rebuilds the per-category
 * SecondProperty totals from that dictionary and, when asked to notify, raises the change events
 * if any total moved. Category-level adds pour a value into the category's courses in list order,
 * so earlier courses fill to capacity before later ones receive anything. Major progress compares
 * these category totals with the target major's requirement, scaled by the next smoothed level.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.MajorNs;
using ProjectSchoolNs.OrganizationalNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public partial class Student : CharacterProfession
    {
        #region Properties
        /// <summary>
        /// Per-club data keyed by club id; GetClubData fills it lazily, so an entry exists only for
        /// clubs that were asked for.
        /// </summary>
        public readonly Dictionary<long, StudentClubData> clubDataDict = new Dictionary<long, StudentClubData>();
        private int level;
        /// <summary>
        /// When set, this proxy is the source of truth for Level; the local field is only read
        /// while no proxy is attached.
        /// </summary>
        public IValueProxy<int> LevelProxy;
        public int Level
        {
            get => LevelProxy?.Value ?? level;
            // The setter writes both the field and the proxy, so the field still holds the last
            // value if the proxy is later removed.
            set
            {
                level = value;
                if (LevelProxy != null)
                {
                    LevelProxy.Value = value;
                }
            }
        }

        /// <summary>
        /// 费用
        /// </summary>
        public int RawFee;
        /// <summary>
        /// 费用增加值
        /// </summary>
        public Property<int> feeAddtion;
        /// <summary>
        /// 费用
        /// </summary>
        public int fee => Mathf.CeilToInt(RawFee + feeAddtion.Value);

        /// <summary>
        /// 社团天赋加成
        /// </summary>
        public Property<float> clubTalentAddtion;
        /// <summary>
        /// 社团能力加成
        /// </summary>
        public Property<float> clubAbilityAddtion;
        /// <summary>
        /// Club membership is looked up through this widget, so clubMember follows whatever widget
        /// is currently assigned.
        /// </summary>
        public ClubWidget ClubWidget;
        /// <summary>
        /// Null when no widget is assigned; otherwise the result comes from the widget's member
        /// dictionary lookup for this student.
        /// </summary>
        public ClubMember clubMember => ClubWidget?.MemberDict.GetValueSafe(this);
        public int praiseCount { get; private set; }
        public int punishCount { get; private set; }
        public Action OnPraiseStudent;
        public Action OnPunishStudent;
        private SecondProperty secondProperty = new SecondProperty();
        /// <summary>
        /// Like LevelProxy, an attached proxy replaces the local SecondProperty instance, and
        /// SyncSecondProperty writes into whichever one is current.
        /// </summary>
        public IValueProxy<SecondProperty> SecondPropertyProxy;
        public SecondProperty SecondProperty => SecondPropertyProxy?.Value ?? secondProperty;
        public Action OnSecondPropertyChanged;
        public Action OnKnowledgeChanged;

        private StudentRaceConfig race;
        private TargetMajorItem targetMajor;
        public TargetMajorItem LastTargetMajor;
        public long studentSourceID;
        /// <summary>
        /// Cached by the ExaminationResult getter and replaced through SetexaminationResult.
        /// </summary>
        private StudentExamResult examinationResult;
        #endregion

        #region 方法
        #region Initialization
        public Student()
        {
            // Only the fee addition is created here; the club bonus properties are not assigned in
            // this class.
            feeAddtion = new Property<int>();
        }
        #endregion

        /// <summary>
        /// Returns the cached data for the club, creating and storing it on first request so later
        /// calls get the same instance.
        /// </summary>
        public StudentClubData GetClubData(ClubBase club)
        {
            if (clubDataDict.TryGetValue(club.Id, out var clubData))
            {
                return clubData;
            }
            clubData = new StudentClubData(this, club.ClubConfig);
            clubDataDict[club.Id] = clubData;
            return clubData;
        }

        /// <summary>
        /// Tops the target course's category up to the combined capacity of every course up to and
        /// including the target in the category list, e.g. capacities 10, 20, 30 with target at
        /// index 1 give 30; a category total of 12 then adds 18.
        /// </summary>
        public void StudyTo([CourseNs.CourseSelector] long courseId)
        {
            // Unknown ids, an empty category list, or a course missing from its own category list
            // all end the call with no change.
            if (!Module<CourseNs.LessonModule>.Instance.TryGetCourse(courseId, out var targetCourse))
            {
                return;
            }
            var courses = Module<CourseNs.LessonModule>.Instance.GetCourseListFromCatgory(targetCourse.categoryType);
            if (courses.IsNullOrEmpty())
            {
                return;
            }
            var id = courses.IndexOf(targetCourse);
            if (id < 0)
            {
                return;
            }
            int capacity = 0;
            for (int i = 0; i <= id; i++)
            {
                var course = courses[i];
                capacity += course.GetKnowledgeCapacity();
            }

            // The comparison uses the whole category total, so knowledge already held in later
            // courses also counts toward the threshold.
            float knowledge = SecondProperty.GetValueFromType(targetCourse.categoryType);
            if (knowledge >= capacity)
            {
                return;
            }
            // Goes through the category overload, which spreads the amount across the category's
            // courses in order and shows an icon.
            AddKnowledgeAndShowIcon(targetCourse.categoryType, capacity - knowledge);
        }

        public StudentRaceConfig Race
        {
            get
            {
                // Unity's object truth test also treats a destroyed config as missing, so the
                // generator's default race is returned in that case too.
                if (!race)
                {
                    return Module<CharacterModule>.Instance.CharacterGeneratorConfig.defaultStudentRace;
                }
                return race;
            }
        }

        public TargetMajorItem TargetMajor
        {
            // Falls back to the module's default major until one is assigned; assigning null
            // restores that fallback.
            get => targetMajor ?? Module<MajorNs.TargetMajorModule>.Instance.DefaultTargetMajor;
            set => targetMajor = value;
        }

        public Property<float> AppendStudyEfficiency { get; set; } = new Property<float>();
        public override Property<float> ManagingAbility { get; } = new Property<float>();

        /// <summary>
        /// Ids missing from the source dictionary fall back to the local student source.
        /// </summary>
        public StudentSourceInstance studentSource => Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.GetValueOrDefault(studentSourceID) ?? Module<StudentSourcesModule>.Instance.localStudentSource;

        /// <summary>
        /// Level 3 gives the full final requirement; level 1.5 gives half and level 0 gives none.
        /// </summary>
        public SecondProperty GetMajorRequirement(float level)
        {
            return TargetMajor.Finalrequirement * (level / 3f);
        }

        public SecondPropertyStruct GetMajorRequirementStruct(float level)
        {
            return TargetMajor.FinalrequirementStruct * (level / 3f);
        }
        #region 知识
        /// <summary>
        /// One SubjectProgress per course id, and the only store that SyncSecondProperty rebuilds
        /// the category totals from.
        /// </summary>
        public Dictionary<long, SubjectProgress> Knowledge = new Dictionary<long, SubjectProgress>();
        /// <summary>
        /// 获取专业知识进度
        /// </summary>
        /// <returns>百分比</returns>
        public float GetCurrentMajorProgress()
        {
            // Uses the current SecondProperty, which may come from the proxy.
            return GetMajorProgress(SecondProperty);
        }
        /// <summary>
        /// 获取专业知识进度
        /// </summary>
        /// <param name="allKnowledge">全部知识</param>
        /// <returns>百分比</returns>
        public float GetMajorProgress(SecondProperty allKnowledge)
        {
            float knowledgeNeeded = 0f;
            float knowledgeContribution = 0f;
            float knowledge = 0f;
            // The requirement is scaled to the next smoothed level from GameLoopSpeedModule, so
            // progress is measured against the upcoming grade, not the current one.
            var nextSmoothLevel = Module<ExamNs.GameLoopSpeedModule>.Instance.GetNextSmoothLevel(level);
            var majorRequirement = GetMajorRequirementStruct(nextSmoothLevel);
            for (CategoryType categoryType = CategoryType.science; categoryType < CategoryType.max; categoryType++)
            {
                var requirement = majorRequirement.GetValueFromType(categoryType);
                if (requirement <= 0) continue;
                knowledgeNeeded += requirement;
                var courseKnowledge = allKnowledge.GetValueFromType(categoryType);
                // Capping each category at its requirement stops a surplus in one category from
                // covering a shortfall in another until every requirement is met.
                knowledgeContribution += Mathf.Min(requirement, courseKnowledge);
                knowledge += courseKnowledge;
            }
            if (knowledgeContribution < knowledgeNeeded)
            {
                return knowledgeContribution * 0.6f / knowledgeNeeded;
            }
            return Mathf.Min(1f, knowledge * 0.6f / knowledgeNeeded);
        }
        /// <summary>
        /// 获取专业知识进度
        /// </summary>
        /// <param name="allKnowledge">全部知识</param>
        /// <returns>百分比</returns>
        public float GetMajorProgress(in SecondPropertyStruct allKnowledge)
        {
            float knowledgeNeeded = 0f;
            float knowledgeContribution = 0f;
            float knowledge = 0f;
            var nextSmoothLevel = Module<ExamNs.GameLoopSpeedModule>.Instance.GetNextSmoothLevel(level);
            var majorRequirement = GetMajorRequirementStruct(nextSmoothLevel);
            for (CategoryType categoryType = CategoryType.science; categoryType < CategoryType.max; categoryType++)
            {
                var requirement = majorRequirement.GetValueFromType(categoryType);
                if (requirement <= 0) continue;
                knowledgeNeeded += requirement;
                var courseKnowledge = allKnowledge.GetValueFromType(categoryType);
                knowledgeContribution += Mathf.Min(requirement, courseKnowledge);
                knowledge += courseKnowledge;
            }
            if (knowledgeContribution < knowledgeNeeded)
            {
                return knowledgeContribution * 0.6f / knowledgeNeeded;
            }
            return Mathf.Min(1f, knowledge * 0.6f / knowledgeNeeded);
        }

        public override bool UseGenericSerialization => false;

        /// <summary>
        /// 增加知识
        /// </summary>
        /// <param name="courseId">课程配置ID</param>
        /// <param name="knowledgeValue">增加的值</param>
        /// <returns>实际增加的值</returns>
        public float AddKnowledge(long courseId, float knowledgeValue, bool syncProperty = true, bool notifyChanged = true)
        {
            // Zero and negative amounts are ignored, so knowledge is never lowered through this
            // path.
            if (knowledgeValue <= 0f) return 0f;
            // SecondProperty is resynced after every gain, or after none, when syncProperty is
            // set.
            float added = 0f;
            if (!Knowledge.TryGetValue(courseId, out var progress))
            {
                progress = new SubjectProgress(courseId, knowledgeValue);
                Knowledge[courseId] = progress;
                // For a new entry the gain is whatever value the new SubjectProgress holds after
                // construction.
                added = progress.KnowledgeValue;
            }
            else
            {
                // A course at or above capacity gains nothing and reports 0, unless it is marked
                // as having infinite knowledge.
                if (progress.KnowledgeValue < progress.Course.GetKnowledgeCapacity() || progress.Course.IsInifiniteKnowledge)
                {
                    float oldValue = progress.KnowledgeValue;
                    progress.AddKnowledgeValue(knowledgeValue);
                    // The gain is measured as the value after minus before, so any clamping done
                    // by AddKnowledgeValue is reflected in the result.
                    added = progress.KnowledgeValue - oldValue;
                }
            }
            // Batch callers pass false here and sync once at the end, so the totals are not
            // rebuilt for every course.
            if (syncProperty)
            {
                SyncSecondProperty(notifyChanged);
            }
            return added;
        }

        /// <summary>
        /// Adds to one course, resyncs with notification and, if the student is visible, shows an
        /// icon for the whole-number part of the gain.
        /// </summary>
        public float AddKnowledgeAndShowIcon(Course course, float knowledgeValue)
        {
            if (knowledgeValue <= 0f) return 0f;
            float oldValue = 0f;
            float modifyValue = 0f;
            if (!Knowledge.TryGetValue(course.Id, out var progress))
            {
                progress = new SubjectProgress(course.Id, knowledgeValue);
                Knowledge[course.Id] = progress;
            }
            else
            {
                if (progress.KnowledgeValue < progress.Course.GetKnowledgeCapacity() || progress.Course.IsInifiniteKnowledge)
                {
                    oldValue = progress.KnowledgeValue;
                    modifyValue = progress.AddKnowledgeValue(knowledgeValue);
                }
                else
                {
                    // A course already at capacity returns the full requested amount without
                    // syncing or showing an icon.
                    return knowledgeValue;
                }
            }
            SyncSecondProperty();
            // The icon count is the change in the integer part, e.g. 2.7 to 4.2 counts 2, and 3.1
            // to 3.9 counts none.
            int newCount = (int)progress.KnowledgeValue - (int)oldValue;
            if (newCount > 0 && characterEntity.IsVisible)
            {
                SceneIconElementGroup.CreateIconCount(course.categoryType.ToString(), newCount,
                        characterEntity, AudioManager.Instance.AudioConfig.SecondPropertyGetAudioEffect, i => ColorPlatteUtil.GetColorByCatgory(course.categoryType));
            }
            return modifyValue;
        }

        /// <summary>
        /// Pours the amount into the category's courses in list order and shows a single icon for
        /// the total whole-number gain.
        /// </summary>
        public void AddKnowledgeAndShowIcon(CategoryType categoryType, float knowledgeValue)
        {
            if (knowledgeValue <= 0f) return;
            float modifyValue = knowledgeValue;
            int newCount = 0;
            var courseList = Module<CourseNs.LessonModule>.Instance.GetCourseListFromCatgory(categoryType);
            foreach (var course in courseList)
            {
                float oldValue = 0f;
                if (!Knowledge.TryGetValue(course.Id, out var progress))
                {
                    progress = new SubjectProgress(course.Id, modifyValue);
                    Knowledge[course.Id] = progress;
                }
                else
                {
                    if (progress.KnowledgeValue < progress.Course.GetKnowledgeCapacity() || progress.Course.IsInifiniteKnowledge)
                    {
                        oldValue = progress.KnowledgeValue;
                        progress.AddKnowledgeValue(modifyValue);
                    }
                    else
                    {
                        // Full courses are skipped, so the remainder spills into the next course
                        // in the list.
                        continue;
                    }
                }
                // Only a positive gain reduces the remainder; the loop stops once nothing is left,
                // and any amount not absorbed by the end of the list is dropped.
                modifyValue -= Mathf.Max(progress.KnowledgeValue - oldValue, 0f);
                newCount += (int)progress.KnowledgeValue - (int)oldValue;
                if (modifyValue <= 0)
                    break;
            }
            // Sync and notification happen once after every course has been touched.
            SyncSecondProperty();
            if (newCount > 0 && characterEntity.IsVisible)
            {
                SceneIconElementGroup.CreateIconCount(categoryType.ToString(), newCount,
                        characterEntity, AudioManager.Instance.AudioConfig.SecondPropertyGetAudioEffect, i => ColorPlatteUtil.GetColorByCatgory(categoryType));
            }
        }

        /// <summary>
        /// 增加知识
        /// </summary>
        /// <param name="course">课程配置</param>
        /// <param name="knowledgeValue">增加的值</param>
        /// <returns>实际增加的值</returns>
        public float AddKnowledge(Course course, float knowledgeValue, bool syncProperty = true, bool notifyChanged = true)
        {
            if (knowledgeValue <= 0f) return 0f;
            // SecondProperty is resynced after every gain, or after none, when syncProperty is
            // set.
            float added = 0f;
            if (!Knowledge.TryGetValue(course.Id, out var progress))
            {
                progress = new SubjectProgress(course, knowledgeValue);
                Knowledge[course.Id] = progress;
                added = progress.KnowledgeValue;
            }
            else
            {
                if (progress.KnowledgeValue < progress.Course.GetKnowledgeCapacity() || progress.Course.IsInifiniteKnowledge)
                {
                    float oldValue = progress.KnowledgeValue;
                    progress.AddKnowledgeValue(knowledgeValue);
                    added = progress.KnowledgeValue - oldValue;
                }
            }
            if (syncProperty)
            {
                SyncSecondProperty(notifyChanged);
            }
            return added;
        }

        /// <summary>
        /// Applies per-course gains with syncing deferred, then syncs once with notification;
        /// returns whether any course actually gained.
        /// </summary>
        public bool AddKnowledge(List<CourseIdValuePair> modifyList, bool showIcon = true)
        {
            if (modifyList == null || modifyList.Count <= 0)
                return false;
            bool modified = false;
            if (showIcon)
            {
                // The pooled dictionary sums actual gains per category, so several courses in one
                // category produce one combined icon.
                using var scope = CollectionPool.GetCollectionScope<Dictionary<CategoryType, float>>();
                foreach (var pair in modifyList)
                {
                    // Each pair's course is fetched from LessonModule before its gain is applied.
                    var course = Module<CourseNs.LessonModule>.Instance.GetCourse(pair.CourseId);
                    float modified2 = AddKnowledge(course, pair.Value, false, false);
                    if (modified2 <= 0)
                        continue;
                    modified = true;
                    scope.Collection.TryGetValue(course.categoryType, out float newCount);
                    scope.Collection[course.categoryType] = modified2 + newCount;
                }
                // Runs even when no course gained, but events fire only if a category total
                // actually changed.
                SyncSecondProperty();
                if (characterEntity.IsVisible && scope.HasItem)
                {
                    foreach (var (categoryType, newCount) in scope.Collection)
                    {
                        // Totals under one point show no icon, and larger totals are truncated,
                        // e.g. 2.9 shows 2.
                        if (newCount < 1)
                        {
                            continue;
                        }

                        SceneIconElementGroup.CreateIconCount(categoryType.ToString(), (int)newCount,
                            characterEntity, AudioManager.Instance.AudioConfig.SecondPropertyGetAudioEffect, i => ColorPlatteUtil.GetColorByCatgory(categoryType));
                    }
                }
            }
            else
            {
                foreach (var pair in modifyList)
                {
                    // Without icons the course-id overload is used directly; each call defers
                    // syncing to the single sync below.
                    if (AddKnowledge(pair.CourseId, pair.Value, false, false) > 0)
                    {
                        modified = true;
                    }
                }
                SyncSecondProperty();
            }

            return modified;
        }

        /// <summary>
        /// Turns the positive category totals of the given SecondProperty into category gains, in
        /// the order arts, sports, science, culture, and applies them with no icons.
        /// </summary>
        public bool AddKnowledge(SecondProperty secondProperty)
        {
            using var scope = CollectionPool.GetCollectionScope<List<CategoryTypeValuePair>>(out var list);
            if (secondProperty.Arts > 0)
            {
                list.Add(new CategoryTypeValuePair() { CategoryType = CategoryType.arts, Value = secondProperty.Arts });
            }
            if (secondProperty.Sports > 0)
            {
                list.Add(new CategoryTypeValuePair() { CategoryType = CategoryType.sports, Value = secondProperty.Sports });
            }
            if (secondProperty.Science > 0)
            {
                list.Add(new CategoryTypeValuePair() { CategoryType = CategoryType.science, Value = secondProperty.Science });
            }
            if (secondProperty.Culture > 0)
            {
                list.Add(new CategoryTypeValuePair() { CategoryType = CategoryType.culture, Value = secondProperty.Culture });
            }
            return AddKnowledge(list, false);
        }

        /// <summary>
        /// Like the course-pair overload, but each category amount is spread across that category's
        /// courses in list order.
        /// </summary>
        public bool AddKnowledge(List<CategoryTypeValuePair> modifyList, bool showIcon = true)
        {
            if (modifyList == null || modifyList.Count <= 0)
                return false;
            bool modified = false;
            if (showIcon)
            {
                using var scope = CollectionPool.GetCollectionScope<Dictionary<CategoryType, float>>();
                foreach (var pair in modifyList)
                {
                    var modifyValue = pair.Value;
                    if (modifyValue <= 0)
                        continue;
                    var courseList = Module<CourseNs.LessonModule>.Instance.GetCourseListFromCatgory(pair.CategoryType);
                    for (int i = 0; i < courseList.Count; i++)
                    {
                        var course = courseList[i];
                        float modified2 = AddKnowledge(course, modifyValue, false, false);
                        // The remainder drops by what each course actually took, so a full course
                        // passes the whole amount on to the next.
                        modifyValue -= modified2;
                        modified = true;
                        if (modifyValue <= 0)
                            break;
                    }
                    // Clamped at zero so that the recorded gain, requested minus remainder, never
                    // exceeds what was requested.
                    modifyValue = Mathf.Max(modifyValue, 0);
                    scope.Collection.TryGetValue(pair.CategoryType, out float newCount);
                    // Gains for the same category listed more than once are added together into
                    // one icon total.
                    scope.Collection[pair.CategoryType] = pair.Value - modifyValue + newCount;
                }
                // A single sync with notification covers every pair.
                SyncSecondProperty();
                if (characterEntity.IsVisible && scope.HasItem)
                {
                    foreach (var (categoryType, newCount) in scope.Collection)
                    {
                        if (newCount < 1)
                        {
                            continue;
                        }

                        SceneIconElementGroup.CreateIconCount(categoryType.ToString(), (int)newCount,
                            characterEntity, AudioManager.Instance.AudioConfig.SecondPropertyGetAudioEffect, i => ColorPlatteUtil.GetColorByCatgory(categoryType));
                    }
                }
            }
            else
            {
                foreach (var pair in modifyList)
                {
                    var categoryType = pair.CategoryType;
                    var modifyValue = pair.Value;
                    if (modifyValue <= 0)
                        continue;
                    var courseList = Module<CourseNs.LessonModule>.Instance.GetCourseListFromCatgory(categoryType);
                    for (int i = 0; i < courseList.Count; i++)
                    {
                        var course = courseList[i];
                        float modified2 = AddKnowledge(course, modifyValue, false, false);
                        modifyValue -= modified2;
                        modified = true;
                        if (modifyValue <= 0)
                            break;
                    }
                }
                // Sync happens once for all categories, after the loops have run without icons.
                SyncSecondProperty();
            }

            return modified;
        }

        /// <summary>
        /// True when the target major's full, unscaled requirement for the category is positive.
        /// </summary>
        public bool NeedCategory(CategoryType category)
        {
            return TargetMajor.FinalrequirementStruct.GetValueFromType(category) > 0;
        }
        #endregion

        /// <summary>
        /// Returning null gives students no default scene mark.
        /// </summary>
        public override SceneIconElementGroup GetDefualtMark()
        {
            return null;
        }

        public override CharacterJobType JobType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get => CharacterJobType.student;
        }

        /// <summary>
        /// Students in a class show the class organization's name; otherwise the grade name for
        /// levels 0 to 3, and a generic student label for any other level.
        /// </summary>
        public override string JobName
        {
            get
            {
                if (OwnerClass != null)
                {
                    return MainOrganization.Organization.GetName();
                }
                switch (Level)
                {
                    case 0:
                        return FrameworkNs.Framework.I18nMgr.GetText("学前班学生");
                    case 1:
                        return FrameworkNs.Framework.I18nMgr.GetText("一年级学生");
                    case 2:
                        return FrameworkNs.Framework.I18nMgr.GetText("二年级学生");
                    case 3:
                        return FrameworkNs.Framework.I18nMgr.GetText("三年级学生");
                    default:
                        return FrameworkNs.Framework.I18nMgr.GetText("学生");
                }
            }
        }

        public override Sprite GetJobIcon(AssetNs.SpriteTable.Size size = AssetNs.SpriteTable.Size.small)
        {
            // The sprite depends only on Level; the size argument is not used.
            return AssetNs.SpriteTable.GetStudentGradeSmallSprite(Level);
        }

        public override Sprite portraitBG => AssetNs.SpriteTable.GetStudentGradeBackGroundSprite(Level);

        /// <summary>
        /// Gives the placeholder text for an empty main slot (no class assigned) or club slot;
        /// other slots get null.
        /// </summary>
        protected override string GetDefaultJobName(JobNumber jobNumber)
        {
            switch (jobNumber)
            {
                case JobNumber.Main: return FrameworkNs.Framework.I18nMgr.GetText("未分配班级");
                case JobNumber.Club: return FrameworkNs.Framework.I18nMgr.GetText("未加入社团");
                default: return null;
            }
        }

        /// <summary>
        /// Managing ability is the only ability a student exposes; every other type reports false
        /// with a null ability.
        /// </summary>
        public override bool TryGetAbility(StaffAbilityType type, out Property<float> ability)
        {
            switch (type)
            {
                case StaffAbilityType.ManagingAbility: ability = ManagingAbility; return true;
                default: ability = null; return false;
            }
        }

        /// <summary>
        /// Null when there is no main organization or when it is not a Class.
        /// </summary>
        public Class OwnerClass => MainOrganization != null && MainOrganization.Organization != null ? MainOrganization.Organization as Class : null;

        public override ScheduleNs.ScheduleInstance BaseSchedule => Module<CharacterModule>.Instance.StudentSubModule.StudentScheduleBase;
        public event Action OnUpdateExamResult;
        /// <summary>
        /// Computed on first read from the examination module, which raises OnUpdateExamResult;
        /// later reads return the cached result until it is replaced.
        /// </summary>
        public StudentExamResult ExaminationResult
        {
            get
            {
                if (examinationResult == null)
                {
                    examinationResult = Module<ExamNs.ExaminationModule>.Instance.CalculateStudentExamResult(characterEntity);
                    OnUpdateExamResult?.Invoke();
                }
                return examinationResult;
            }
        }

        /// <summary>
        /// Replaces the cached result, possibly with null so that the next read recalculates it,
        /// and always raises the update event.
        /// </summary>
        public void SetexaminationResult(StudentExamResult current)
        {
            examinationResult = current;
            OnUpdateExamResult?.Invoke();
        }
        #endregion

        /// <summary>
        /// With onLoad the count is restored silently, with no statistics, message or event.
        /// Otherwise the global punishment statistic grows too, and every punishment at a total of
        /// three or more shows the expel prompt.
        /// </summary>
        public void Punish(int count, bool onLoad = false)
        {
            this.punishCount += count;
            if (onLoad)
                return;
            Module<StatisticsNs.StatisticsModule>.Instance.punishmentCount += count;

            if (this.punishCount >= 3)
            {
                UINs.CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("处分"), characterEntity.Name + FrameworkNs.Framework.I18nMgr.GetText("处分已达到3次，可以选择劝退该学生。"), characterEntity.CharacterInfo.Icon, null, "CommonSoftMessageBoxV2", 3f);
            }
            OnPunishStudent?.Invoke();
        }

        /// <summary>
        /// With onLoad only the count is restored; otherwise the praise event is raised after the
        /// count grows.
        /// </summary>
        public void Praise(int count, bool onLoad = false)
        {
            this.praiseCount += count;
            if (onLoad)
                return;
            TagBuffNs.Tag tag = null;
            if (tag != null)
            {
                UINs.CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("表彰"), characterEntity.Name + FrameworkNs.Framework.I18nMgr.GetFormartText("获得表彰", "获得表彰（{0}）。", tag.GetTagName()), characterEntity.CharacterInfo.Icon, null, "CommonSoftMessageBoxV2", 3f);
            }
            OnPraiseStudent?.Invoke();
        }

        /// <summary>
        /// Resets the category totals and re-adds every course's knowledge under its course's
        /// category. With notifyChanged false this happens silently; otherwise the four old totals
        /// are compared with the new ones.
        /// </summary>
        public void SyncSecondProperty(bool notifyChanged = true)
        {
            var secondProperty = SecondProperty;
            if (!notifyChanged)
            {
                secondProperty.Reset();
                foreach (var (courseId, subjectProgress) in Knowledge)
                {
                    secondProperty.AddValueFromType(subjectProgress.Course.categoryType, subjectProgress.KnowledgeValue);
                }
                return;
            }
            else
            {
                var culture1 = secondProperty.Culture;
                var science1 = secondProperty.Science;

                var arts1 = secondProperty.Arts;
                var sports1 = secondProperty.Sports;
                secondProperty.Reset();
                foreach (var (courseId, subjectProgress) in Knowledge)
                {
                    secondProperty.AddValueFromType(subjectProgress.Course.categoryType, subjectProgress.KnowledgeValue);
                }
                var culture = secondProperty.Culture;
                var science = secondProperty.Science;

                var arts = secondProperty.Arts;
                var sports = secondProperty.Sports;

                // Approximate comparison keeps float rounding from the rebuild from firing events
                // when nothing really changed.
                bool changed = !Mathf.Approximately(culture1, culture);
                if (!Mathf.Approximately(science1, science))
                {
                    changed = true;
                }

                if (!Mathf.Approximately(arts1, arts))
                {
                    changed = true;
                }
                if (!Mathf.Approximately(sports1, sports))
                {
                    changed = true;
                }

                // Both events fire together, and only when at least one of the four category
                // totals moved.
                if (changed)
                {
                    OnSecondPropertyChanged?.Invoke();
                    OnKnowledgeChanged?.Invoke();
                }

            }
        }

        /// <summary>
        /// 获取知识进度
        /// </summary>
        /// <param name="course">课程配置</param>
        /// <param name="autoAdd">不存在时是否自动添加</param>
        public SubjectProgress GetKnowledgeProgress(Course course, bool autoAdd = false)
        {
            if (Knowledge.TryGetValue(course.Id, out var value))
            {
                return value;
            }
            else if (autoAdd)
            {
                value = new SubjectProgress(course, 0);
                Knowledge[course.Id] = value;
                return value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Passing null makes Race fall back to the default race.
        /// </summary>
        public void SetRace(StudentRaceConfig race)
        {
            this.race = race;
        }
    }
}
