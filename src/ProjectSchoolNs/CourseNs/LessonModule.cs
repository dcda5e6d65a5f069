using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.ScheduleSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.MusicEditorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using ProjectSchoolNs.WorldNs.FacilityNs;

#nullable enable
namespace ProjectSchoolNs.CourseNs
{
    /// <summary>
    /// Besides being a module, it takes part in the archive cycle: OnLoadArchive seeds a new game,
    /// OnSaveArchive writes the record and OnAfterLoadArchive restores it. It is also an updatable
    /// whose OnUpdate flushes the dirty sets.
    /// </summary>
    public class LessonModule : Module<LessonModule>, IArchiveableModule ,IArchiveAfterLoadProcessModule,IUpdatable
    {
        /// <summary>
        /// Saved record for the whole module. The arrays start empty, so when nothing was written
        /// the restore loops in OnAfterLoadArchive and ReadTeachingPlanPO run zero times.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentity("Course.LessonData")]
        private class LessonModuleArchiveData : ArchiveData
        {
            public bool UnlockAutoPlan;

            public long[] UnlockCourses = new long[0];

            public Course_PO[] Courses = new Course_PO[0];

            public LessonPlan_PO[] LessonPlans = new LessonPlan_PO[0];
        }

        /// <summary>
        /// One entry of courseCountDict: a consumable course id and its remaining stock.
        /// </summary>
        [Serializable]
        private struct Course_PO
        {
            public long CourseId;

            public int Count;
        }

        /// <summary>
        /// One layer of one slot. IsSet false means the layer is reset on load. IsCategory chooses
        /// between CategoryType and CourseId. On load, a zero TeacherUniqueId or FacilityInstanceId
        /// means nothing is designated.
        /// </summary>
        [Serializable]
        private struct LessonSlot_PO
        {
            public bool IsSet;
            public bool IsCategory;
            public long CourseId;
            public CategoryType CategoryType;
            /// <summary>
            /// Only read on load, and only when TeacherUniqueId is 0; it is then converted to a
            /// long id.
            /// </summary>
            [Obsolete("use TeacherUniqueId")]
            public SerializedGuid TeacherId;
            public long TeacherUniqueId;
            public long FacilityInstanceId;
        }

        /// <summary>
        /// One record per class. LessonSlots holds layer 0 and LessonSlots1 holds layer 1, and
        /// element i maps to ClassLessonPlan.LessonSlots[i] for both writing and reading.
        /// </summary>
        [Serializable]
        private class LessonPlan_PO
        {
            /// <summary>
            /// Save writes null here and stores ClassOrgId instead; load only converts this string
            /// when ClassOrgId is 0.
            /// </summary>
            [Obsolete("Use ClassOrgId")]
            public string? ClassId;
            public long ClassOrgId;
            public LessonSlot_PO[] LessonSlots = new LessonSlot_PO[ClassLessonPlan.MaxSlotCount];
            public LessonSlot_PO[] LessonSlots1 = new LessonSlot_PO[ClassLessonPlan.MaxSlotCount];
        }
        
        /// <summary>
        /// OnSaveArchive stamps LatestVersion (1) on the record; CompatibleVersion (0) is exposed
        /// through the interface.
        /// </summary>
        private class LessonModuleArchiveVersionHolder : IArchiveVersionHolder
        {
            public readonly ulong Version0 = 0;
            public ulong CompatibleVersion => Version0;
            
            public readonly ulong Version1 = 1;
            public ulong LatestVersion => Version1;
        }

        private LessonModuleArchiveVersionHolder archiveVersionHolder = new LessonModuleArchiveVersionHolder();

        public GameFunction AutoPlan { get; } = new GameFunction();

        /// <summary>
        /// Set by LessonCheck on every interval change: -1 outside the six intervals it recognises,
        /// 0 to 5 otherwise.
        /// </summary>
        private int currentLessonIndex = -1;
        /// <summary>
        /// Built in OnLoad from CommonModuleConfig; only exposed through ClassSubjectSchedule.
        /// </summary>
        private ScheduleInstance classSubjectSchedule = null!;
        /// <summary>
        /// Resolved in OnLoad through TryGetCourse. It is used for every day's first slot in
        /// InitClassLessonPlan and in the auto-plan template.
        /// </summary>
        private Course defaultMatin = null!;
        /// <summary>
        /// Loaded in OnLoad. TryGetCourse, GetCourse and GetCourseListFromCatgory also load it when
        /// they are called while it is still null.
        /// </summary>
        private CourseConfig courseConfig = null!;
        private float noTeacherWaiteTrickTime;
        private bool unlockAutoPlan;
        /// <summary>
        /// Course id to course, filled by UnlockCourse and emptied by RelockCourse and OnUnload.
        /// CheckCourseIsUnlock reads it, and its keys are saved as UnlockCourses.
        /// </summary>
        private Dictionary<long, Course> unlockCourses = new Dictionary<long, Course>();
        /// <summary>
        /// One plan per class. Entries are created by OnAddClass or on demand by
        /// GetClassLessonPlanFromClass, and removed and released by OnRemoveClass.
        /// </summary>
        private Dictionary<OrganizationalNs.Class, ClassLessonPlan> classLessonPlans = new Dictionary<OrganizationalNs.Class, ClassLessonPlan>();
        /// <summary>
        /// At most one running context per class. StartLesson replaces it and StopLesson removes it
        /// before recycling it.
        /// </summary>
        private Dictionary<OrganizationalNs.Class, LessonStateContext> lessonStateContextDict = new Dictionary<OrganizationalNs.Class, LessonStateContext>();
        /// <summary>
        /// Filled only when a lesson actually starts with a teacher. OnTeacherRemoved uses it to
        /// stop that teacher's lesson, and StopLesson(Lesson) removes the entry.
        /// </summary>
        private Dictionary<CharacterEntity, Lesson> teacherLessonDict = new Dictionary<CharacterEntity, Lesson>();
        /// <summary>
        /// Classes whose last CheckClassLessonPlanState found HasError; OnRemoveClass drops the
        /// class and raises the state events.
        /// </summary>
        private HashSet<OrganizationalNs.Class> classLessonPlanStateErrors = new HashSet<OrganizationalNs.Class>();
        /// <summary>
        /// Course id to the number of lessons that EndLesson counted because they were still
        /// running normally at their end.
        /// </summary>
        private Dictionary<long, int> studyLessonCountDict = new Dictionary<long, int>();
        /// <summary>
        /// Stock of consumable courses. It is restored from the archive, raised by AddCourse and
        /// RecycleCourse, and lowered by the consume methods, which drop an entry once it reaches
        /// zero.
        /// </summary>
        private Dictionary<long, int> courseCountDict = new Dictionary<long, int>();
        /// <summary>
        /// Furniture id to the (course id, value) pairs from each course's SubjectProgressModifies;
        /// rebuilt in OnLoad.
        /// </summary>
        public Dictionary<long, List<CourseIdValuePair>> FurnitureCourseMap = new Dictionary<long, List<CourseIdValuePair>>();
        /// <summary>
        /// Warning type to definition, rebuilt in OnLoad. When the config lists the same type
        /// twice, the later definition wins.
        /// </summary>
        private Dictionary<CourseWarningType, CourseWarningDefinition> courseWarnings = new Dictionary<CourseWarningType, CourseWarningDefinition>();
        /// <summary>
        /// Classes needing the full pipeline (preview, course state, plan validation). OnUpdate
        /// drains this set first.
        /// </summary>
        private HashSet<OrganizationalNs.Class> classLessonPlanDirty = new HashSet<OrganizationalNs.Class>();
        /// <summary>
        /// Classes needing only CourseState.Refresh. OnScheduleIndexChanged fills it;
        /// RefreshDirtyClassPlan removes classes it already handled.
        /// </summary>
        private HashSet<OrganizationalNs.Class> classCourseStateDirty = new HashSet<OrganizationalNs.Class>();
        /// <summary>
        /// Classes needing only a preview recomputation; drained last in OnUpdate.
        /// </summary>
        private HashSet<OrganizationalNs.Class> classLessonPreviewDirty = new HashSet<OrganizationalNs.Class>();
        /// <summary>
        /// One NavMeshPath reused by every CalculateFacilityScore call as the output buffer for
        /// path finding.
        /// </summary>
        private NavMeshPath path = new NavMeshPath();

        public event Action<LessonSlot>? OnSlotCourseChanged;
        public event Action<LessonSlot>? OnSlotTeacherChanged;
        public event Action<LessonSlot>? OnSlotFacilityChanged;
        public event Action<Lesson>? OnStartLesson;
        public event Action<Lesson>? OnEndLesson;
        public event Action? OnLessonSchedulesChanged;
        public event Action OnAnyClassLessonPlanStateChanged;
        public event Action<OrganizationalNs.Class> OnClassLessonPlanStateChanged;
        public event Action<OrganizationalNs.Class> OnClassLessonPreviewChanged;
        public event Action OnAnyClassLessonPreviewChanged;
        public event Action? OnStudyLessonCountChanged;
        public event Action? OnCourseCountChanged;
        public event Action? OnCourseLocked;
        public event Action<CategoryType, int>? OnConfigCourse;
        public Action<OrganizationalNs.Class?, Course?>? OnLessonfinish;
        public Action<Lesson>? onGiveKnowledge;

        /// <summary>
        /// Only a brand-new archive is handled here. It unlocks the game mode's initial courses.
        /// Saved games are restored later in OnAfterLoadArchive.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
            {
                // 添加初始解锁的课程
                var courses = Module<GameModeModule>.Instance.CurGameModeConfig.InitialCourses;
                if (!courses.IsNullOrEmpty())
                {
                    for (int i = 0; i < courses.Count; i++)
                    {
                        var id = courses[i];
                        // redPoint is true, so UnlockCourse adds a red point for courses that are
                        // listed, in stock and not of type other.
                        UnlockCourse(id, true);
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the latest version before writing the flag, the unlock ids, the consumable stock
        /// and every class's plan.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<LessonModuleArchiveData>();
            archiveData.Version = archiveVersionHolder.LatestVersion;
            archiveData.UnlockAutoPlan = unlockAutoPlan;
            WriteTeachingPlanPO(archiveData);
        }

        /// <summary>
        /// Restores unlocks first, then replaces the stock, then reads the plans. UnlockCourse
        /// skips its dirty marking while an archive is loading, so a single full dirty marking is
        /// queued at the end instead.
        /// </summary>
        void IArchiveAfterLoadProcessModule.OnAfterLoadArchive(ArchiveContext archiveContext)
        {
            if (archiveContext.IsNewArchive)
                return;
            var archiveData = archiveContext.GetData<LessonModuleArchiveData>();
            this.unlockAutoPlan = archiveData.UnlockAutoPlan;
            for (int i = 0; i < archiveData.UnlockCourses.Length; i++)
            {
                var courseId = archiveData.UnlockCourses[i];
                // redPoint false, so restoring a save raises no new prompts.
                UnlockCourse(courseId, false);
            }

            // Cleared before filling, so stock from an earlier session does not mix with the saved
            // values.
            courseCountDict.Clear();
            for (int i = 0; i < archiveData.Courses.Length; i++)
            {
                var coursePO = archiveData.Courses[i];
                courseCountDict[coursePO.CourseId] = coursePO.Count;
            }

            // Plans are rebuilt from the saved slots. Course ids resolve through the course
            // config, not through unlockCourses, so locked courses are still restored.
            ReadTeachingPlanPO(archiveData);
            // Two frames later every class is marked dirty, and the next OnUpdate after that runs
            // the full refresh for each one.
            Singleton<TimerManager>.Instance.AddDelayFrameCall(2, DirtyAllClassLessonPlan);
        }

        /// <summary>
        /// Rebuilds all three arrays from the live dictionaries. LessonPlans is sized to the plan
        /// count and filled below in enumeration order.
        /// </summary>
        private void WriteTeachingPlanPO(LessonModuleArchiveData archiveData)
        {
            archiveData.LessonPlans = new LessonPlan_PO[classLessonPlans.Count];
            archiveData.UnlockCourses = unlockCourses.Keys.ToArray();
            if (courseCountDict.Count >= 0)
            {
                // Each stock entry becomes one Course_PO; entries removed at zero stock are absent
                // from the save.
                archiveData.Courses = courseCountDict.Select(t =>
                {
                    return new Course_PO()
                    {
                        CourseId = t.Key,
                        Count = t.Value,
                    };
                }).ToArray();
            }


            int i = 0;
            // i follows the dictionary's enumeration, so every slot of LessonPlans is filled. Load
            // matches records by ClassOrgId, not by position.
            foreach (var (_, classLessonPlan) in classLessonPlans)
            {
                var classLessonPlanArchiveData = CreateLessonPlanPO(classLessonPlan);
                archiveData.LessonPlans[i++] = classLessonPlanArchiveData;
            }
        }

        /// <summary>
        /// Builds one class record, writing layer 0 into LessonSlots and layer 1 into LessonSlots1.
        /// </summary>
        private LessonPlan_PO CreateLessonPlanPO(ClassLessonPlan classLessonPlan)
        {
            LessonPlan_PO lessonPlanPo = new LessonPlan_PO();

            #pragma warning disable CS0618 // Type or member is obsolete
            // The obsolete string id is written as null, so saved files carry only ClassOrgId.
            lessonPlanPo.ClassId = null;
            #pragma warning restore CS0618 // Type or member is obsolete
            lessonPlanPo.ClassOrgId = classLessonPlan.CurClass.Id;

            WriteLessonSlotLayer(classLessonPlan, lessonPlanPo.LessonSlots, 0);
            WriteLessonSlotLayer(classLessonPlan, lessonPlanPo.LessonSlots1, 1);

            return lessonPlanPo;
        }

        /// <summary>
        /// Copies layer layerIndex of each slot into the array. LessonSlot_PO is a struct, so the
        /// local copy is edited and then stored back. Slots whose layer is unset are skipped and
        /// keep the default element with IsSet false. The array length (MaxSlotCount) drives the
        /// loop, so the plan must have at least that many slots.
        /// </summary>
        private void WriteLessonSlotLayer(ClassLessonPlan classLessonPlan, LessonSlot_PO[] lessonSlotLayerPOs, int layerIndex)
        {
            for (int i = 0; i < lessonSlotLayerPOs.Length; i++)
            {
                var lessonSlotLayerPO = lessonSlotLayerPOs[i];
                var curLayer = classLessonPlan.LessonSlots[i].GetLayer(layerIndex);
                if (!curLayer.IsSet)
                {
                    continue;
                }

                lessonSlotLayerPO.IsSet = true;
                lessonSlotLayerPO.IsCategory = curLayer.IsCategory;
                // Category layers save only their CategoryType; designated-course layers save only
                // the course id.
                if (lessonSlotLayerPO.IsCategory)
                {
                    lessonSlotLayerPO.CategoryType = curLayer.CategoryType;
                }
                else
                {
                    // A layer without a designated course saves id 0.
                    lessonSlotLayerPO.CourseId = curLayer.DesignatedCourse ? curLayer.DesignatedCourse.Id : 0;
                }

                if (curLayer.DesignatedFacility != null)
                {
                    lessonSlotLayerPO.FacilityInstanceId = curLayer.DesignatedFacility.InstanceId;
                }

                // The teacher is saved through the character's long Id in TeacherUniqueId; the
                // obsolete field is left at its default.
                if (curLayer.DesignatedTeacher != null)
                {
                    #pragma warning disable CS0618 // Type or member is obsolete
                    lessonSlotLayerPO.TeacherUniqueId = curLayer.DesignatedTeacher.Id;
                    #pragma warning restore CS0618 // Type or member is obsolete
                }

                // Writing the edited copy back is what makes the changes land in the array.
                lessonSlotLayerPOs[i] = lessonSlotLayerPO;
            }
        }

        /// <summary>
        /// Applies each saved plan to the class with the same organisation id. Records whose class
        /// no longer exists are skipped. GetClassLessonPlanFromClass creates a default plan when
        /// the class has none yet.
        /// </summary>
        private void ReadTeachingPlanPO(LessonModuleArchiveData archiveData)
        {
            for (int i = 0; i < archiveData.LessonPlans.Length; i++)
            {
                var lessonPlanPo = archiveData.LessonPlans[i];
                var orgId = lessonPlanPo.ClassOrgId;
                // Older saves stored only the string class id. It is converted to a long only when
                // the numeric id is missing.
                if ((orgId==0)&&(!string.IsNullOrEmpty(lessonPlanPo.ClassId)))
                {
                    orgId = Utilities.ConvertGuid2Int64(lessonPlanPo.ClassId);
                }
                if (Module<OrganizationModule>.Instance.TryGetOrgainzation(orgId, out OrganizationalNs.Class curClass))
                {
                    var classLessonPlan = GetClassLessonPlanFromClass(curClass);
                    ReadLessonSlotLayer(classLessonPlan, lessonPlanPo.LessonSlots, 0);
                    ReadLessonSlotLayer(classLessonPlan, lessonPlanPo.LessonSlots1, 1);
                }
            }
        }

        /// <summary>
        /// Mirrors WriteLessonSlotLayer. Each saved layer is turned into a SimpleLessonSlot and
        /// applied with FromSimpleLessonSlot(…, true).
        /// </summary>
        private void ReadLessonSlotLayer(ClassLessonPlan classLessonPlan, LessonSlot_PO[] lessonSlotLayerPOs, int layerIndex)
        {
            for (int i = 0; i < lessonSlotLayerPOs.Length; i++)
            {
                var lessonSlotLayerPO = lessonSlotLayerPOs[i];
                var curLayer = classLessonPlan.LessonSlots[i].GetLayer(layerIndex);
                if (!lessonSlotLayerPO.IsSet)
                {
                    // A layer saved as unset is explicitly reset, so it does not keep a default
                    // course that the plan set up when it was created.
                    curLayer.SetDefault(true, false, false);
                    continue;
                }
                

                var setSimpleLessonSlot = new SimpleLessonSlot()
                {
                    IsSet = true,
                    IsCategory = lessonSlotLayerPO.IsCategory,
                    
                };
                if (setSimpleLessonSlot.IsCategory)
                {
                    setSimpleLessonSlot.CategoryType = lessonSlotLayerPO.CategoryType;
                }
                else
                {
                    // GetCourse returns whatever the config's TryGetCourse leaves in its out
                    // value; unknown ids are not filtered here.
                    setSimpleLessonSlot.DesignatedCourse = GetCourse(lessonSlotLayerPO.CourseId)!;
                }

                long instanceId = lessonSlotLayerPO.TeacherUniqueId;
                #pragma warning disable CS0618 // Type or member is obsolete
                // Legacy teacher ids are converted from the stored Guid only when the numeric id
                // is 0.
                if (instanceId==0 && !lessonSlotLayerPO.TeacherId.IsEmpty)
                {
                    instanceId = Utilities.ConvertGuid2Int64(lessonSlotLayerPO.TeacherId.ToGuid());
                }
                #pragma warning restore CS0618 // Type or member is obsolete
                // A zero id means no designated teacher, and the field is left unset.
                if (instanceId != 0)
                {
                    setSimpleLessonSlot.DesignatedTeacher = Module<CharacterModule>.Instance.GetCharacterEntity(instanceId);
                }

                long facilityInstanceId = lessonSlotLayerPO.FacilityInstanceId;
                // Facilities are looked up by instance id in the map's facility sub-module; 0
                // means none.
                if (facilityInstanceId != 0)
                {
                    setSimpleLessonSlot.DesignatedFacility = Module<MapModule>.Instance.FacilitySubModule.GetMapFacility(facilityInstanceId);
                }

                curLayer.FromSimpleLessonSlot(setSimpleLessonSlot, true);
            }
        }


        private LessonCell lessonCell = null!;

        /// <summary>
        /// Loaded from the UI prefab table on first use. The implicit bool check reloads it
        /// whenever the cached reference tests false, including after OnUnload nulls it.
        /// </summary>
        public LessonCell LessonCell
        {
            get
            {
                if (lessonCell)
                    return lessonCell;
                lessonCell = ObjectTable.GetUIPrefab<LessonCell>("LessonCell");
                return lessonCell;
            }
        }


        private LessonCell lessonCellOther = null!;

        /// <summary>
        /// Same lazy load as LessonCell, from a different prefab name.
        /// </summary>
        public LessonCell LessonCellOther
        {
            get
            {
                if (lessonCellOther)
                    return lessonCellOther;
                lessonCellOther = ObjectTable.GetUIPrefab<LessonCell>("LessonCellOther");
                return lessonCellOther;
            }
        }

        
        /// <summary>
        /// Start and end of each lesson clip, scaled by 60 and rounded, sorted by start; built by
        /// RefreshLessonTime.
        /// </summary>
        public Vector2Int[] lessonTime { get; private set; } = null!;

        public Dictionary<long, int> StudyLessonCountDict => studyLessonCountDict;

        public Dictionary<long, int> CourseCountDict => courseCountDict;

        public HashSet<OrganizationalNs.Class> ClassLessonPlanStateErrors => classLessonPlanStateErrors;

        public Dictionary<CharacterEntity, Lesson> TeacherLessonDict => teacherLessonDict;

        public Dictionary<OrganizationalNs.Class, LessonStateContext> LessonStateContextDict => lessonStateContextDict;

        public Dictionary<OrganizationalNs.Class, ClassLessonPlan> ClassLessonPlans => classLessonPlans;

        public IReadOnlyDictionary<long, Course> UnlockCourses => unlockCourses;

        public ScheduleInstance ClassSubjectSchedule => classSubjectSchedule;

        public Course DefaultMatin => defaultMatin;

        /// <summary>
        /// Null until the club function is unlocked; afterwards the configured default club course.
        /// </summary>
        public Course? DefaultClub => Module<ClubModule>.Instance.ClubFunction.IsUnlock ? GetCourse(courseConfig.DefaultClubCourseId)! : null;

        public int CurrentLessonIndex => currentLessonIndex;

        public float NoTeacherWaiteTrickTime => noTeacherWaiteTrickTime;

        public CourseConfig CourseConfig => courseConfig;


        /// <summary>
        /// Maps the interval index to a slot within today. Example: scheduleIndex 4 or 5 gives 2,
        /// 10 to 12 give 5, and any unlisted value gives 0. CurLessonSlotNumber adds Day times the
        /// slots per day.
        /// </summary>
        public int CurLessonSlotIndexToday => Module<SchoolTimeIntervalModule>.Instance.scheduleIndex switch
        {
            -1 or 0 or 1 => 0,
            2 or 3 => 1,
            4 or 5 => 2,
            6 or 7 => 3,
            8 or 9 => 4,
            10 or 11 or 12 => 5,
            _ => 0
        };

        /// <summary>
        /// Week slot number of the next lesson: Day * LessonSlotCountInOneDay plus an offset for
        /// the interval. Example: Day 1 at scheduleIndex 3 gives LessonSlotCountInOneDay + 2.
        /// Values at or beyond MaxSlotCount become -1, which callers read as no more slots this
        /// week.
        /// </summary>
        public int NextLessonSlotIndex
        {
            get
            {
                int nextSlotIndex = Module<TimeModule>.Instance.Day * ClassLessonPlan.LessonSlotCountInOneDay;
                switch (Module<SchoolTimeIntervalModule>.Instance.scheduleIndex)
                {
                    case -1:
                    case 0:
                        break;
                    case 1:
                        nextSlotIndex += 1;
                        break;
                    case 2:
                    case 3:
                        nextSlotIndex += 2;
                        break;
                    case 4:
                    case 5:
                        nextSlotIndex += 3;
                        break;
                    case 6:
                    case 7:
                        nextSlotIndex += 4;
                        break;
                    case 8:
                    case 9:
                        nextSlotIndex += 5;
                        break;
                    case 10:
                    case 11:
                    case 12:
                        nextSlotIndex += 6;
                        break;
                }

                if (nextSlotIndex >= ClassLessonPlan.MaxSlotCount)
                    nextSlotIndex = -1;
                return nextSlotIndex;
            }
        }

        /// <summary>
        /// True only for interval indices 1, 2, 4, 6, 8 and 10. RefreshPreviewCourseList and
        /// AllocationCategoriesV2 use it to decide whether the current slot is still being taught.
        /// </summary>
        public bool InLessonTime
        {
            get
            {
                switch (Module<SchoolTimeIntervalModule>.Instance.scheduleIndex)
                {
                    case -1: return false;
                    case 0: return false;
                    case 1: return true;
                    case 2: return true;
                    case 3: return false;
                    case 4: return true;
                    case 5: return false;
                    case 6: return true;
                    case 7: return false;
                    case 8: return true;
                    case 9: return false;
                    case 10: return true;
                    case 11: return false;
                    case 12: return false;
                }
                return false;
            }
        }


        /// <summary>
        /// A second interval-to-slot mapping that advances one interval earlier than
        /// CurLessonSlotIndexToday. Example: index 3 or 4 gives 2, and 11 or 12 give 6.
        /// CheckClassLessonPlanState uses the week form of it to decide which slots count as
        /// passed.
        /// </summary>
        public int CurLessonSlotIndexWithoutRecess
        {
            get
            {
                return Module<SchoolTimeIntervalModule>.Instance.scheduleIndex switch
                {
                    -1 or 0 or 1 => 0,
                    2 => 1,
                    3 or 4 => 2,
                    5 or 6 => 3,
                    7 or 8 => 4,
                    9 or 10 => 5,
                    11 or 12 => 6,
                    _ => 0
                };
            }
        }

        public int CurLessonSlotNumber => Module<TimeModule>.Instance.Day * ClassLessonPlan.LessonSlotCountInOneDay + CurLessonSlotIndexToday;
        public int CurLessonSlotNumberInWeekWithoutRecess => Module<TimeModule>.Instance.Day * ClassLessonPlan.LessonSlotCountInOneDay + CurLessonSlotIndexWithoutRecess;

        /// <summary>
        /// Count of normal lessons already begun today; it stops at 4 from interval index 7 on, and
        /// unlisted values give 0.
        /// </summary>
        public int NormalLessonCount
        {
            get
            {
                return Module<SchoolTimeIntervalModule>.Instance.scheduleIndex switch
                {
                    -1 or 0 or 1 => 0,
                    2 => 1,
                    3 or 4 => 2,
                    5 or 6 => 3,
                    7 or 8 or 9 or 10 or 11 or 12 => 4,
                    _ => 0
                };
            }
        }
        /// <summary>
        /// Assumes four normal lessons per day. Example: Day 2 at scheduleIndex 5 gives 2*4 + 3 =
        /// 11.
        /// </summary>
        public int NormalLessonCountInWeek
        {
            get
            {
                return Module<TimeModule>.Instance.Day * 4 + NormalLessonCount;
            }
        }

        /// <summary>
        /// Loads configs before anything reads them, because RefreshFurnitureCourseMap and
        /// RefreshLessonTime both use courseConfig. It subscribes to class, organisation, teacher,
        /// facility and interval events, and OnUnload removes the same handlers.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            // The club function calls OnUnlockClubFunction when it unlocks, which fills every club
            // slot.
            Module<ClubModule>.Instance.ClubFunction.SetUnlockHandle(OnUnlockClubFunction);
            courseConfig = GetConfig<CourseConfig>();

            var commonModuleConfig = GetConfig<CommonModuleConfig>();
            classSubjectSchedule = new ScheduleInstance(commonModuleConfig.ClassSubjectSchedule);
            // defaultMatin stays at its out value when the configured id is not found.
            courseConfig.TryGetCourse(commonModuleConfig.DefaultMatin, out defaultMatin);

            courseWarnings.Clear();
            foreach (var warning in courseConfig.warnings)
            {
                courseWarnings[warning.type] = warning;
            }

            Module<OrganizationModule>.Instance.ClassSubModule.OnAddClass += OnAddClass;
            Module<OrganizationModule>.Instance.ClassSubModule.OnRemoveClass += OnRemoveClass;
            Module<OrganizationModule>.Instance.OnOrganizationRemove += OnOrganizationRemove;
            Module<OrganizationModule>.Instance.OnOrganizationCreate += OnOrganizationCreate;
            Module<CharacterModule>.Instance.TeacherSubModule.OnStaffRemoved += OnTeacherRemoved;
            

            Module<MapModule>.Instance.FacilitySubModule.OnFacilityOpenStateChanged += OnFacilityOpenStateChanged;
            // LessonCheck runs on every interval change to update currentLessonIndex and play the
            // bells.
            Module<SchoolTimeIntervalModule>.Instance.OnIntervalChanged += LessonCheck;

            RefreshFurnitureCourseMap();
            RefreshLessonTime();
        }

        /// <summary>
        /// Removes every handler added in OnLoad, drops the cached prefabs, releases each plan, and
        /// clears the running-lesson, teacher and unlock maps.
        /// </summary>
        protected override void OnUnload()
        {
            Module<OrganizationModule>.Instance.ClassSubModule.OnAddClass -= OnAddClass;
            Module<OrganizationModule>.Instance.ClassSubModule.OnRemoveClass -= OnRemoveClass;
            Module<OrganizationModule>.Instance.OnOrganizationRemove -= OnOrganizationRemove;
            Module<OrganizationModule>.Instance.OnOrganizationCreate -= OnOrganizationCreate;

            Module<CharacterModule>.Instance.TeacherSubModule.OnStaffRemoved -= OnTeacherRemoved;

            Module<MapModule>.Instance.FacilitySubModule.OnFacilityOpenStateChanged -= OnFacilityOpenStateChanged;
            Module<SchoolTimeIntervalModule>.Instance.OnIntervalChanged -= LessonCheck;

            

            lessonCell = null;
            lessonCellOther = null;
            
            classLessonPlanStateErrors.Clear();
            foreach (var (_, classLessonPlan) in classLessonPlans)
            {
                classLessonPlan.Release();
            }

            classLessonPlans.Clear();

            lessonStateContextDict.Clear();
            teacherLessonDict.Clear();
            unlockCourses.Clear();
            base.OnUnload();
        }

        /// <summary>
        /// Collects the start and end of every clip on the first track whose exact type is
        /// ScheduleEventTrack and whose enter event is StartCourse. The break stops after that
        /// track, so later event tracks are ignored. Times are multiplied by 60 and rounded, for
        /// example a clip starting at 8.5 becomes 510.
        /// </summary>
        private void RefreshLessonTime()
        {
            var tracks = courseConfig.classSchedule.GetOutputTracks();
            var startCourseTimes = new List<Vector2Int>();
            foreach (TrackAsset track in tracks!)
            {
                var clips = track.GetClips();
                if (track.GetType() == typeof(ScheduleEventTrack))
                {
                    var scheduleEventTrack = (ScheduleEventTrack)track;
                    foreach (var clip in clips)
                    {
                        var scheduleBlockEventAsset = (ScheduleBlockEventAsset)clip.asset;
                        if (scheduleBlockEventAsset.EnterEvent is StartCourse)
                        {
                            startCourseTimes.Add(new Vector2Int(Mathf.RoundToInt((float)clip.start * 60), Mathf.RoundToInt((float)clip.end * 60)));
                        }
                    }
                    break;
                }
            }

            // Sorting by start lets GetCurrentLessonIndex return the earliest lesson that has not
            // yet ended.
            lessonTime = startCourseTimes.OrderBy(c => c.x).ToArray();
        }

        /// <summary>
        /// Rebuilds the furniture-to-course lookup and registers each furniture id with the
        /// facility service for its course. A course listing the same furniture twice adds two
        /// pairs and two registrations.
        /// </summary>
        private void RefreshFurnitureCourseMap()
        {
            FurnitureCourseMap.Clear();
            foreach (var (_, course) in courseConfig.CourseMap)
            {
                foreach (var item in course.SubjectProgressModifies)
                {
                    if (!FurnitureCourseMap.TryGetValue(item.FurnitureId, out var map))
                    {
                        map = new List<CourseIdValuePair>();
                        FurnitureCourseMap[item.FurnitureId] = map;
                    }

                    map.Add(new CourseIdValuePair(course.Id, item.Value));
                    Module<FacilityServiceModule>.Instance.AddSubjectFurniture(item.FurnitureId, course);
                }
            }
        }

        /// <summary>
        /// 获取现在的上课序号
        /// </summary>
        /// <returns></returns>
        public int GetCurrentLessonIndex()
        {
            // Returns the first lesson whose end minute is still after DayTime. Example: with
            // lessonTime [(480,525),(540,585)] and DayTime 530 the result is 1, so a time between
            // lessons points at the upcoming one.
            var time = Module<TimeModule>.Instance.DayTime;

            var index = lessonTime.FirstIndexOf(ct => ct.y > time);
            return index;
        }

        /// <summary>
        /// 将所有班级的课表设置为脏，并在一定的时间之后更新
        /// </summary>
        public void SetAllClassesDirty()
        {
            // Only marks classes; the work happens in the next OnUpdate through
            // RefreshDirtyClassPlan.
            foreach (var item in Module<OrganizationModule>.Instance.ClassSubModule.ClassList)
            {
                SetClassLessonPlanDirty(item);
            }
        }

        /// <summary>
        /// 将单个班级的课表设置为脏
        /// </summary>
        public void SetClassLessonPlanDirty(OrganizationalNs.Class? dirtyClass)
        {
            // Null is ignored, and adding a class already in the set has no further effect.
            if (dirtyClass == null)
            {
                return;
            }

            classLessonPlanDirty.Add(dirtyClass);
        }

        /// <summary>
        /// Runs the full pipeline for every marked class. The set is first copied into a pooled
        /// list so the loop stays valid if the refresh code adds classes to the set.
        /// </summary>
        public void RefreshDirtyClassPlan()
        {
            using var scope = CollectionPool.GetCollectionScope(out List<OrganizationalNs.Class> cacheList);
            foreach (var curClass in classLessonPlanDirty)
            {
                cacheList.Add(curClass);
            }

            foreach (var curClass in cacheList)
            {
                // The preview comes first because CheckClassLessonPlanState reads
                // GetPreviewOrCourse. Course state comes next because the check reads
                // CourseState.AbnormalCount. The class is then taken out of the narrower dirty
                // sets so OnUpdate does not repeat that work this frame.
                RefreshPreviewCourseList(curClass, true);
                classLessonPreviewDirty.Remove(curClass);
                RefreshCourseState(curClass);
                classCourseStateDirty.Remove(curClass);
                // The per-class state event fires only when the check ran, which needs an existing
                // plan; the preview event fires regardless.
                if (CheckClassLessonPlanState(curClass))
                {
                    OnClassLessonPlanStateChanged?.Invoke(curClass);
                }

                OnClassLessonPreviewChanged?.Invoke(curClass);
            }

            // The set is cleared after the loop. The two "any" events fire once per batch, not
            // once per class.
            classLessonPlanDirty.Clear();
            OnAnyClassLessonPlanStateChanged?.Invoke();
            OnAnyClassLessonPreviewChanged?.Invoke();
        }
        
        /// <summary>
        /// 立即刷新目标班级的课表
        /// </summary>
        public void RefreshClassPlanImmediately(OrganizationalNs.Class curClass, bool checkToStartLesson)
        {
            // Same steps as RefreshDirtyClassPlan for one class, without waiting for OnUpdate.
            // checkToStartLesson is passed through to the preview refresh. The class stays in
            // classLessonPlanDirty if it was already marked.
            RefreshPreviewCourseList(curClass, checkToStartLesson);
            classLessonPreviewDirty.Remove(curClass);
            RefreshCourseState(curClass);
            classCourseStateDirty.Remove(curClass);
            if (CheckClassLessonPlanState(curClass))
            {
                OnClassLessonPlanStateChanged?.Invoke(curClass);
            }
            OnClassLessonPreviewChanged?.Invoke(curClass);
            OnAnyClassLessonPlanStateChanged?.Invoke();
            OnAnyClassLessonPreviewChanged?.Invoke();
        }

        private void RefreshCourseStates()
        {
            // The dirty set is iterated as a pooled copy and cleared afterwards.
            using var scope = classCourseStateDirty.ToPoolListScope(out List<OrganizationalNs.Class> cacheList);
            foreach (var curClass in cacheList)
            {
                RefreshCourseState(curClass);
            }

            classCourseStateDirty.Clear();
        }

        private void RefreshCourseState(OrganizationalNs.Class curClass)
        {
            // Does nothing for a class without a plan; unlike GetClassLessonPlanFromClass, it
            // never creates one.
            if (!TryGetClassLessonPlanFromClass(curClass, out var classLessonPlan))
            {
                return;
            }

            classLessonPlan.CourseState.Refresh();
        }

        /// <summary>
        /// Validates one class's plan into its ClassLessonPlanState and the error set. It returns
        /// false only when the class has no plan. Matin and club slots are always normal. Passed
        /// slots are marked as passed. Locked courses are flagged. Each current or future normal
        /// slot is checked for a course, students, a teacher and a facility. Finally every teacher
        /// in use is checked against the required teaching ability of their category.
        /// </summary>
        private bool CheckClassLessonPlanState(OrganizationalNs.Class checkClass)
        {
            if (!TryGetClassLessonPlanFromClass(checkClass, out var classLessonPlan))
            {
                return false;
            }

            using var hashScope = CollectionPool.GetHashSetScope(out HashSet<CharacterNs.Teacher> classTeachers);
            var classLessonPlanState = classLessonPlan.ClassLessonPlanState;
            var lessonSlots = classLessonPlan.LessonSlots;

            var hasCourseButNoStudent = false;
            // unsetCourse starts true only when the class has members. It is cleared by any passed
            // or future slot with an unlocked course, so it stays true only when a populated class
            // has no usable course at all.
            var unsetCourse = checkClass.ClassMember.MemberCount > 0;
            classLessonPlanState.SetSlotCount(lessonSlots.Length);
            // The red point follows the course state's abnormal count, which RefreshCourseState
            // computed just before.
            classLessonPlanState.SetUseRedPoint(classLessonPlan.CourseState.AbnormalCount > 0);

            for (int index = 0; index < lessonSlots.Length; index++)
            {
                var lessonSlot = lessonSlots[index];
                foreach (var lessonSlotLayer in lessonSlot.Layers)
                {
                    // Every layer is reset to normal first, so only the checks below can mark a
                    // layer abnormal, and non-normal slot types stay normal.
                    lessonSlotLayer.IsNormal = true;
                }

                if (lessonSlot.SlotType != ClassLessonSlotMask.Normal)
                {
                    continue;
                }

                var curLayer = lessonSlot.ActiveLayer;
                var course = curLayer.GetPreviewOrCourse();
                // A slot holding a locked course is skipped by all other checks. It is reported as
                // locked only when it is current or still ahead in the week.
                if (course != null && !CheckCourseIsUnlock(course))
                {
                    curLayer.IsNormal = true;
                    classLessonPlanState.SetSlotLockCourseState(index, index >= CurLessonSlotNumberInWeekWithoutRecess);
                    continue;
                }

                classLessonPlanState.SetSlotLockCourseState(index, false);

                // Slots before the current week position (by
                // CurLessonSlotNumberInWeekWithoutRecess) are already over. They count toward
                // unsetCourse but are not judged.
                if (index < CurLessonSlotNumberInWeekWithoutRecess)
                {
                    curLayer.IsNormal = true;

                    if (unsetCourse && course != null)
                    {
                        unsetCourse = false;
                    }

                    classLessonPlanState.SetSlotIsPass(index);
                    continue;
                }

                var isNormal = true;
                if (course != null)
                {
                    unsetCourse = false;
                    // A course in a class without members marks the slot abnormal and later
                    // disables the ability check.
                    if (checkClass.ClassMember.MemberCount <= 0)
                    {
                        hasCourseButNoStudent = true;
                        isNormal = false;
                    }
                }
                else
                {
                    // A future normal slot without a course is abnormal. It skips the teacher and
                    // facility checks and is not reported as a teacher or facility problem.
                    isNormal = false;
                    curLayer.IsNormal = isNormal;
                    continue;
                }

                //老师的判定
                var noTeacher = false;
                // Only courses taught by a teacher need one. Each assigned teacher's job is
                // collected for the ability check after the loop.
                if (curLayer.CourseTeacherType == CourseTeacherType.teacher)
                {
                    var teacher = curLayer.GetTeacher();
                    if (teacher == null) //如果老师为null，直接不允许上课
                    {
                        noTeacher = true;
                        isNormal = false;
                    }
                    else
                    {
                        var teacherJob = teacher.Job as Teacher;
                        classTeachers.Add(teacherJob!);
                    }
                }

                //课程地点判定
                classLessonPlanState.SetSlotTeacherState(index, noTeacher);
                var noMapFacility = false;
                var isOver = false;
                // Only facility-place courses need a facility. If the class has a
                // SeatProviderWidget whose capacity is below the class's member capacity, the slot
                // is reported as over capacity but stays normal.
                if (course != null && course.placeType == CoursePlaceType.facility)
                {
                    var mapFacility = curLayer.GetFacility(course);
                    if (mapFacility == null) //如果没有设施，直接不允许上课
                    {
                        noMapFacility = true;
                        isNormal = false;
                    }
                    else
                    {
                        var wonderDormitory = lessonSlot.CurClass.modules.FirstT<SeatProviderWidget>();
                        if (wonderDormitory != null)
                        {
                            var maxStudents = wonderDormitory.CalculateCapacity();
                            if (lessonSlot.CurClass.ClassMember.Capacity > maxStudents)
                            {
                                isOver = true;
                            }
                        }
                    }
                }

                classLessonPlanState.SetSlotFacilityState(index, noMapFacility);
                classLessonPlanState.SetSlotPositionState(index,isOver);

                curLayer.IsNormal = isNormal;
            }

            using var hashSetScope = CollectionPool.GetHashSetScope(out HashSet<long> unpassExamTeacherIds);

            //如果没有不合格的情况，那就开始检查老师学识是否合格了
            if (!hasCourseButNoStudent && classTeachers.Count > 0)
            {
                using var dictScoped = CollectionPool.GetCollectionScope<Dictionary<CategoryType, float>>(out var requiredValues);
                foreach (var teacher in classTeachers)
                {
                    // The ability is truncated to an int before comparing. Example: 59.8 becomes
                    // 59 and fails a requirement of 60.
                    var abilityValueFromType = (int)teacher.GetAbilityValueFromType(StaffAbilityType.TeachingAbility);
                    if (!requiredValues.TryGetValue(teacher.CategoryType, out var requiredAbility))
                    {
                        // The required ability is computed once per category and cached for the
                        // other teachers of that category.
                        requiredValues[teacher.CategoryType] = requiredAbility = classLessonPlan.CourseState.GetRequiredAbility(teacher.CategoryType);
                    }

                    if (abilityValueFromType < requiredAbility)
                    {
                        unpassExamTeacherIds.Add(teacher.CharacterEntity.Id);
                    }
                }
            }

            // Teachers below the requirement are stored even when the set is empty, which clears
            // an earlier deficiency.
            classLessonPlanState.SetAbilityDeficiency(unpassExamTeacherIds);

            classLessonPlanState.UnPassExam = classLessonPlan.CourseState.AbnormalCount > 0;

            classLessonPlanState.UnsetCourse = unsetCourse;

            // Any locked slot of this class raises OnCourseLocked on every check, not just when
            // the lock first appears.
            if (classLessonPlanState.LockCourseSlot.Count > 0)
            {
                OnCourseLocked?.Invoke();
            }

            // Keeps classLessonPlanStateErrors in step with HasError, so it can be read without
            // recomputing.
            if (!classLessonPlanState.HasError)
            {
                classLessonPlanStateErrors.Remove(checkClass);
            }
            else
            {
                classLessonPlanStateErrors.Add(checkClass);
            }

            return true;
        }

        /// <summary>
        /// Reacts to a facility opening or closing. Only the first running context that uses this
        /// facility is examined. A normal lesson whose facility closed, or a FacilityNotOpen
        /// context whose facility opened, is restarted so StartLesson re-evaluates it. Every other
        /// case leaves things as they are.
        /// </summary>
        private void OnFacilityOpenStateChanged(MapFacility? mapFacility)
        {
            foreach (var (_, lessonStateContext) in lessonStateContextDict)
            {
                if (lessonStateContext.Facility != mapFacility)
                {
                    continue;
                }

                switch (lessonStateContext.State)
                {
                    case LessonState.NormalLesson:
                        if (mapFacility.IsOpen)
                            return;
                        break;
                    case LessonState.NoStudent:
                    case LessonState.NoCourse:
                    case LessonState.NoFacility:
                        return;
                    case LessonState.FacilityNotOpen:
                        if (!mapFacility.IsOpen)
                            return;
                        break;
                    default:
                        return;
                }

                // Class and slot are read before StopLesson, because StopLesson recycles the
                // context.
                var curClass = lessonStateContext.CurClass;
                var lessonSlot = lessonStateContext.LessonSlot;
                StopLesson(lessonStateContext,false);
                StartLesson(curClass, lessonSlot,false);
                // Returning right away also means the dictionary changed by StopLesson and
                // StartLesson is not enumerated any further.
                return;
            }
        }

        /// <summary>
        /// A new organisation may provide a facility. Any class with a facility-place course whose
        /// active layer has no designated facility is marked dirty so its next refresh can pick
        /// one. One matching slot is enough to mark the class.
        /// </summary>
        private void OnOrganizationCreate(OrganizationalNs.OrganizationBase organization)
        {
            foreach (var (curClass, classLessonPlan) in classLessonPlans)
            {
                for (int i = 0; i < classLessonPlan.LessonSlots.Length; i++)
                {
                    LessonSlot classLessonSlot = classLessonPlan.LessonSlots[i];
                    var curCourse = classLessonSlot.ActiveLayer.GetPreviewOrCourse();
                    if (curCourse == null)
                    {
                        continue;
                    }

                    if (curCourse.placeType != CoursePlaceType.facility)
                    {
                        continue;
                    }

                    if (classLessonSlot.ActiveLayer.DesignatedFacility != null)
                    {
                        continue;
                    }

                    SetClassLessonPlanDirty(curClass);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Only full organisations own a map facility. Every layer of every plan that designated
        /// its facility has the facility cleared with SetFacility(null, true).
        /// </summary>
        private void OnOrganizationRemove(OrganizationalNs.OrganizationBase organization)
        {
            if (organization is not OrganizationalNs.Organization curOrg)
            {
                return;
            }

            foreach (var (_, classLessonPlan) in classLessonPlans)
            {
                for (int i = 0; i < classLessonPlan.LessonSlots.Length; i++)
                {
                    var layers = classLessonPlan.LessonSlots[i].Layers;
                    for (int j = 0; j < layers.Length; j++)
                    {
                        var lessonSlotLayer = layers[j];
                        if (lessonSlotLayer.DesignatedFacility == curOrg.MapFacility)
                        {
                            lessonSlotLayer.SetFacility(null,true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A removed teacher first has their running lesson stopped as not a normal end. Then every
        /// designation of them in any layer of any plan is cleared.
        /// </summary>
        private void OnTeacherRemoved(CharacterEntity characterEntity)
        {
            if (teacherLessonDict.TryGetValue(characterEntity, out var lesson))
            {
                StopLesson(lesson,false);
            }

            foreach (var (_, classLessonPlan) in classLessonPlans)
            {
                for (int i = 0; i < classLessonPlan.LessonSlots.Length; i++)
                {
                    var layers = classLessonPlan.LessonSlots[i].Layers;
                    for (int j = 0; j < layers.Length; j++)
                    {
                        var lessonSlotLayer = layers[j];
                        if (lessonSlotLayer.DesignatedTeacher == characterEntity)
                        {
                            lessonSlotLayer.SetTeacher(null,true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the schedule, day-start and archive-loaded handlers that OnStop removes, then marks
        /// every class for a full refresh.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            Module<SchoolTimeIntervalModule>.Instance.OnScheduleIndexChanged += OnScheduleIndexChanged;
            Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded += OnArchiveLoaded;
            DirtyAllClassLessonPlan();
        }

        protected override void OnStop()
        {
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded -= OnArchiveLoaded;
            Module<SchoolTimeIntervalModule>.Instance.OnScheduleIndexChanged -= OnScheduleIndexChanged;
            Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
            base.OnStop();
        }

        /// <summary>
        /// After an archive loads, every class whose context is not a normal lesson (no students,
        /// course or facility, or a closed facility) is restarted on the same daily index so its
        /// state is re-evaluated. The list is a pooled copy, because StopLesson removes entries
        /// from the dictionary.
        /// </summary>
        private void OnArchiveLoaded()
        {
            using var scope = LessonStateContextDict.Values.Where(t => t.State != LessonState.NormalLesson).ToPoolListScope(out var lessonStateContexts);
            foreach (var lessonStateContext in lessonStateContexts)
            {
                // Index and class are read before StopLesson recycles the context.
                var index = lessonStateContext.Index;
                var curClass = lessonStateContext.CurClass;
                StopLesson(lessonStateContext, false);
                StartLesson(curClass, index);
            }
        }

        /// <summary>
        /// A new interval changes which slots are passed and next, so course state and previews of
        /// every class are marked. The plan itself is not marked.
        /// </summary>
        private void OnScheduleIndexChanged()
        {
            classCourseStateDirty.AddRange(Module<OrganizationModule>.Instance.ClassSubModule.ClassList);
            classLessonPreviewDirty.AddRange(Module<OrganizationModule>.Instance.ClassSubModule.ClassList);
        }

        /// <summary>
        /// Clearing before refilling also drops classes that are no longer in ClassList.
        /// </summary>
        private void DirtyAllClassLessonPlan()
        {
            classLessonPlanDirty.Clear();
            classLessonPlanDirty.AddRange(Module<OrganizationModule>.Instance.ClassSubModule.ClassList);
        }

        public CourseWarningDefinition GetCourseWarningDefinition(CourseWarningType courseWarningType)
        {
            // Returns null when the config has no definition for the type.
            return courseWarnings.TryGetValue(courseWarningType, out var courseWarningDefinition) ? courseWarningDefinition : null!;
        }

        /// <summary>
        /// 是否有班级的课程卡槽处于锁定状态
        /// </summary>
        /// <returns></returns>
        public bool HasLockCourseSlot()
        {
            // Reads the locked-slot lists written by the last CheckClassLessonPlanState of each
            // plan; nothing is recomputed here.
            foreach (var (curClass, classLessonPlan) in classLessonPlans)
            {
                if (classLessonPlan.ClassLessonPlanState.LockCourseSlot.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnGameDayStart(int day)
        {
            // A failure is logged instead of propagating to the day-start event's caller.
            try
            {
                DirtyAllClassLessonPlan();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// 上课下课
        /// </summary>
        private void LessonCheck(SchoolTimeInterval last, SchoolTimeInterval current)
        {
            switch (last)
            {
                case SchoolTimeInterval.课间休息:
                    break;
                case SchoolTimeInterval.课前:
                    break;
                case SchoolTimeInterval.班会:
                    break;
                case SchoolTimeInterval.第一节课:
                    break;
                case SchoolTimeInterval.第二节课:
                    break;
                case SchoolTimeInterval.午休:
                    break;
                case SchoolTimeInterval.第三节课:
                    break;
                case SchoolTimeInterval.第四节课:
                    break;
                case SchoolTimeInterval.第五节课:
                    break;
                case SchoolTimeInterval.放学后:
                    break;
            }

            // Reset on every change, so intervals not listed below leave the index at -1.
            currentLessonIndex = -1;

            // During a disaster no bells are played, but currentLessonIndex still advances.
            bool play = !Module<DisasterNs.DisasterModule>.Instance.isInDisaster;
            switch (current)
            {
                case SchoolTimeInterval.课间休息:
                    if (!play) break;
                    PlayLessonAudio(false);
                    break;
                case SchoolTimeInterval.班会:
                    currentLessonIndex = 0;
                    break;
                case SchoolTimeInterval.第一节课:
                    if (play)
                    {
                        PlayLessonAudio(true);
                    }
                    currentLessonIndex = 1;
                    break;
                case SchoolTimeInterval.第二节课:
                    if (play)
                    {
                        PlayLessonAudio(true);
                    }
                    currentLessonIndex = 2;
                    break;
                case SchoolTimeInterval.午休:
                    if (!play) break;
                    PlayLessonAudio(false);
                    break;
                case SchoolTimeInterval.第三节课:
                    if (play)
                        PlayLessonAudio(true);
                    currentLessonIndex = 3;
                    break;
                case SchoolTimeInterval.第四节课:
                    if (play)
                        PlayLessonAudio(true);
                    currentLessonIndex = 4;
                    break;
                case SchoolTimeInterval.第五节课:
                    if (play)
                        PlayLessonAudio(true);
                    currentLessonIndex = 5;
                    break;
                case SchoolTimeInterval.放学后:
                    if (play)
                        PlayLessonAudio(false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// start picks the start or end bell. The school's configured song is tried through the
        /// music editor first and played once; if no player can be created, a fixed one-shot audio
        /// event is played instead.
        /// </summary>
        private void PlayLessonAudio(bool start)
        {
            if (start)
            {
                if (Module<MusicEditorModule>.Instance.TryCreateMusicScorePlayer(Module<SchoolModule>.Instance.LessonStartSongMuv, false, out var musicScorePlayer))
                {
                    musicScorePlayer.Loop = false;
                    musicScorePlayer.Play(true);
                }
                else
                {
                    
                    Singleton<AudioNs.AudioManager>.Instance.PlayOneShot("event:/Main/LessonStart");
                }
            }
            else
            {
                if (Module<MusicEditorModule>.Instance.TryCreateMusicScorePlayer(Module<SchoolModule>.Instance.LessonEndSongMuv, false, out var musicScorePlayer))
                {
                    musicScorePlayer.Loop = false;
                    musicScorePlayer.Play(true);
                }
                else
                {
                    Singleton<AudioNs.AudioManager>.Instance.PlayOneShot("event:/Main/LessonEnd");
                }
            }
        }

        private void OnAddClass(OrganizationalNs.Class curClass)
        {
            InitClassLessonPlan(curClass);
        }

        /// <summary>
        /// Builds the default plan for a class and stores it, replacing any existing entry.
        /// SetDirty is subscribed to the class's job changes and, when present, to the facility's
        /// ClassCourseBrakeNeeded condition; OnRemoveClass removes both. RefreshCourseState runs at
        /// the end so the new plan has a course state right away.
        /// </summary>
        private void InitClassLessonPlan(OrganizationalNs.Class curClass)
        {
            var classLessonPlan = new ClassLessonPlan(curClass);
            curClass.onJobChanged += classLessonPlan.SetDirty;
            var wonderFacilities = curClass.MapFacility.OperatingConditionsInstance.FirstT<ClassCourseBrakeNeeded>();
            if (wonderFacilities != null)
            {
                wonderFacilities.OnValueChanged += classLessonPlan.SetDirty;
            }

            //设置默认课程内容
            var curDefaultClub = DefaultClub;
            // Each day's slot array from GetLessonSlotsByDay is filled in place, one LessonSlot
            // per position.
            for (int i = 0; i < 5; i++) //依次为周一到周五
            {
                var lessonSlots = classLessonPlan.GetLessonSlotsByDay(i);
                for (int j = 0; j < lessonSlots.Length; j++)
                {
                    LessonSlot lessonSlot;
                    // The first slot of each day is a Matin slot with the default course on its
                    // basic layer.
                    if (j == 0) //默认早读
                    {
                        lessonSlot = new LessonSlot(curClass, i, j, ClassLessonSlotMask.Matin);
                        lessonSlot.BasicLayer.SetCourse(defaultMatin);
                    }
                    else if (j == lessonSlots.Length - 1) //默认社团
                    {
                        lessonSlot = new LessonSlot(curClass, i, j, ClassLessonSlotMask.Club);
                        if (Module<ClubModule>.Instance.ClubFunction.IsUnlock)
                        {
                            lessonSlot.BasicLayer.SetCourse(curDefaultClub);
                        }
                    }
                    else
                    {
                        // Every other slot is a Normal slot left empty for the player or
                        // auto-plan.
                        lessonSlot = new LessonSlot(curClass, i, j, ClassLessonSlotMask.Normal);
                    }

                    lessonSlots[j] = lessonSlot;
                }
            }

            classLessonPlans[curClass] = classLessonPlan;
            RefreshCourseState(curClass);
        }

        /// <summary>
        /// Tears a class down in reverse of InitClassLessonPlan. It stops the running lesson,
        /// removes the SetDirty subscriptions, turns off the red point and releases the plan. Each
        /// step that calls into other code is wrapped, so one failure does not stop the rest.
        /// </summary>
        private void OnRemoveClass(OrganizationalNs.Class curClass)
        {
            if (lessonStateContextDict.TryGetValue(curClass, out var lessonStateContext))
            {
                try
                {
                    StopLesson(lessonStateContext, false);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            if (classLessonPlans.Remove(curClass, out var classLessonPlan))
            {
                curClass.onJobChanged -= classLessonPlan.SetDirty;
                // The facility condition is only looked up when the class still has a map
                // facility.
                if (curClass.MapFacility != null)
                {
                    var wonderFacilities = curClass.MapFacility.OperatingConditionsInstance.FirstT<ClassCourseBrakeNeeded>();
                    if (wonderFacilities != null)
                    {
                        wonderFacilities.OnValueChanged -= classLessonPlan.SetDirty;
                    }
                }

                try
                {
                    classLessonPlan.ClassLessonPlanState.SetUseRedPoint(false);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                classLessonPlan.Release();
            }

            // The state events fire only when the class was in the error set, so listeners can
            // refresh error displays.
            if (classLessonPlanStateErrors.Remove(curClass))
            {
                OnClassLessonPlanStateChanged?.Invoke(curClass);
                OnAnyClassLessonPlanStateChanged?.Invoke();
            }
        }

        //启动授课
        private void StartLesson(LessonStateContext lessonStateContext, MapFacility? facility, Course? subject, CharacterEntity? teacher, List<CharacterEntity> students)
        {
            // The context is set to NormalLesson before the Lesson starts. The teacher is
            // registered in teacherLessonDict so OnTeacherRemoved can stop this lesson.
            // Subscribers are notified after StartCourse.
            lessonStateContext.State = LessonState.NormalLesson;
            var lesson = new Lesson(subject, lessonStateContext.CurClass, teacher, facility, students, lessonStateContext.LessonSlotLayer);
            lessonStateContext.Lesson = lesson;
            if (teacher != null)
            {
                teacherLessonDict[teacher] = lesson;
            }

            lesson.StartCourse();
            OnStartLesson?.Invoke(lesson);
        }

        //停止上课
        public void StopClassLesson(OrganizationalNs.Class curClass)
        {
            // Does nothing when the class has no running context; otherwise the lesson stops as
            // not a normal end.
            if (!lessonStateContextDict.TryGetValue(curClass, out var lessonStateContext))
            {
                return;
            }

            StopLesson(lessonStateContext, false);
        }

        //下课
        public void EndLesson(OrganizationalNs.Class curClass, int index)
        {
            // Ignored when the class's running context is for a different index, so a late end
            // call cannot stop a newer lesson.
            if (!lessonStateContextDict.TryGetValue(curClass, out var lessonStateContext) || lessonStateContext.Index != index)
            {
                return;
            }

            // Only lessons still running normally count toward studyLessonCountDict; failed states
            // end without counting.
            if (lessonStateContext.State == LessonState.NormalLesson)
            {
                AddStudyLessonCount(lessonStateContext.Lesson.Course);
            }

            StopLesson(lessonStateContext, true);
        }

        private void AddStudyLessonCount(Course course)
        {
            // TryGetValue leaves count at 0 for a new course, so the first lesson stores 1.
            studyLessonCountDict.TryGetValue(course.Id, out int count);
            count++;
            studyLessonCountDict[course.Id] = count;

            OnStudyLessonCountChanged?.Invoke();
        }

        /// <summary>
        /// Adds stock only for consumable courses; count 0 is a no-op. A negative count subtracts,
        /// and the entry is kept here even if it reaches zero or less.
        /// </summary>
        public void AddCourse(Course course, int count = 1)
        {
            if (count == 0)
            {
                return;
            }

            if (!course.Consumables)
            {
                return;
            }

            courseCountDict.TryGetValue(course.Id, out int oldValue);
            oldValue += count;
            courseCountDict[course.Id] = oldValue;
            OnCourseCountChanged?.Invoke();
        }

        public void AddCourse([CourseSelector] long id, int count = 1)
        {
            // Unknown ids are ignored.
            if (!TryGetCourse(id, out var course))
            {
                return;
            }

            AddCourse(course, count);
        }

        /// <summary>
        /// Returns one unit of a consumable course, creating the entry when it was missing.
        /// </summary>
        public void RecycleCourse(Course course)
        {
            if (!course.Consumables)
            {
                return;
            }

            courseCountDict.TryGetValue(course.Id, out int oldValue);
            oldValue++;
            courseCountDict[course.Id] = oldValue;
            OnCourseCountChanged?.Invoke();
        }

        /// <summary>
        /// Removes one unit. A course with no entry changes nothing and raises no event. An entry
        /// reaching zero is removed, so GetCourseCount then returns 0 through the missing-entry
        /// path.
        /// </summary>
        public void ConsumeCourse(Course course)
        {
            if (!course.Consumables)
            {
                return;
            }

            if (!courseCountDict.TryGetValue(course.Id, out int oldValue))
            {
                return;
            }

            oldValue--;
            if (oldValue <= 0)
            {
                courseCountDict.Remove(course.Id);
            }
            else
            {
                courseCountDict[course.Id] = oldValue;
            }

            OnCourseCountChanged?.Invoke();
        }

        /// <summary>
        /// Non-consumable courses always succeed without counting. Consumables fail only when they
        /// have no entry. Example: with stock 1 the call removes the entry and returns true, and
        /// the next call returns false.
        /// </summary>
        public bool TryConsumeCourse(Course course)
        {
            if (!course.Consumables)
            {
                return true;
            }

            if (!courseCountDict.TryGetValue(course.Id, out int oldValue))
            {
                return false;
            }

            oldValue--;
            if (oldValue <= 0)
            {
                courseCountDict.Remove(course.Id);
            }
            else
            {
                courseCountDict[course.Id] = oldValue;
            }

            OnCourseCountChanged?.Invoke();
            return true;
        }

        public bool TryGetLessonStataContextByLessonSlot(LessonSlot lessonSlot, out LessonStateContext lessonStateContext)
        {
            // The class's running context must also belong to this exact slot instance; a context
            // for another slot of the same class does not match.
            if (lessonStateContextDict.TryGetValue(lessonSlot.CurClass, out lessonStateContext) && lessonStateContext.LessonSlot == lessonSlot)
            {
                return true;
            }

            lessonStateContext = null;
            return false;
        }

        public bool TryGetLessonStataContextByClass(OrganizationalNs.Class curClass, out LessonStateContext lessonStateContext)
        {
            if (lessonStateContextDict.TryGetValue(curClass, out lessonStateContext))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts the lesson for today's slot at courseIndex. Classes with an override schedule are
        /// skipped. Any running lesson is stopped first as not a normal end.
        /// </summary>
        public void StartLesson(OrganizationalNs.Class curClass, int courseIndex)
        {
            if (curClass == null || curClass.OverrideSchedule != null)
            {
                return;
            }

            var classLessonPlan = GetClassLessonPlanFromClass(curClass);
            // GetClassLessonPlanFromClass creates a plan when missing, so this returns only when
            // the class tests false.
            if (classLessonPlan == null)
            {
                return;
            }

            var daySubject = classLessonPlan.GetLessonSlotsByDay(Module<TimeModule>.Instance.Day);
            var lessonSlot = daySubject[courseIndex];
            //重复调用停止函数
            StopClassLesson(curClass);
            
            StartLesson(curClass, lessonSlot, true);
        }

        /// <summary>
        /// Replaces the class's running context with a fresh one for the slot's active layer. Its
        /// state becomes NoStudent, NoCourse, NoFacility or FacilityNotOpen, or a Lesson starts.
        /// Students are taken from the class members at call time. lastLessonIsNormalEnd applies
        /// only to a context that is still running.
        /// </summary>
        public void StartLesson(OrganizationalNs.Class curClass, LessonSlot lessonSlot, bool lastLessonIsNormalEnd = false)
        {
            if (lessonStateContextDict.TryGetValue(curClass, out var lessonStateContext))
            {
                StopLesson(lessonStateContext, lastLessonIsNormalEnd);
            }

            var activeLayer = lessonSlot.ActiveLayer;
            var course = activeLayer.GetCourse();
            lessonStateContext = LessonStateContext.Take(curClass, activeLayer, course);
            lessonStateContextDict[curClass] = lessonStateContext;
            var teacher = activeLayer.GetTeacher();
            var students = curClass.ClassMember.Characters;
            // With no students nothing else is set up; the context only records the state.
            if (students.Count == 0)
            {
                lessonStateContext.State = LessonState.NoStudent;
                return;
            }

            // An empty Normal slot gives students the configured default behaviour, which
            // StopLesson removes when this context ends.
            if (!course)
            {
                lessonStateContext.State = LessonState.NoCourse;
                if (lessonSlot.SlotType == ClassLessonSlotMask.Normal)
                {
                    AddDefaultStudentBehaviours(curClass);
                }

                return;
            }

            // Any default behaviour left over from an earlier empty slot is removed once a course
            // exists.
            RemoveDefaultStudentBehaviours(curClass);
            var facility = activeLayer.GetFacility();
            // Only facility-place courses search for a replacement when the layer's facility is
            // missing or closed. The pick is stored on the layer with false, so storing it does
            // not trigger a lesson start. Other place types keep whatever GetFacility returned.
            if (facility == null || !facility.IsOpen)
            {
                if (course != null && course.placeType == CoursePlaceType.facility)
                {
                    facility = FindBestFacilityByLessonSlot(activeLayer, course);
                    activeLayer.SetFacility(facility, false);
                }
            }

            lessonStateContext.Facility = facility;
            // A missing facility gives NoFacility and a closed one gives FacilityNotOpen. Either
            // way an event circle explains it, and StopLesson closes the circle.
            if (facility == null || !facility.IsOpen)
            {
                lessonStateContext.State = facility == null ? LessonState.NoFacility : LessonState.FacilityNotOpen;
                // The circle gets the teacher and a copy of the student list under two role keys.
                var characters = new Dictionary<string, List<CharacterEntity>>();
                characters["教师"] = new List<CharacterEntity>() { teacher };
                characters["学生"] = new List<CharacterEntity>(curClass.ClassMember.Characters);
                var eventCircle = Module<EventCircleNs.EventCircleModule>.Instance.CreateEventCircle(courseConfig.NoClassRoomEventCircleId);
                if (eventCircle == null)
                {
                    // Without a configured event circle the state is still recorded, but nothing
                    // is shown.
                    return;
                }

                lessonStateContext.EventCircleInstanceV2 = eventCircle;
                using var scope = StringUtility.TakeStringBuilderScope(out var sb);
                // Names the place the course needs: the class name for main-classroom courses, the
                // first configured facility type for facility courses, or a localized generic
                // label otherwise.
                switch (course!.placeType)
                {
                    case CoursePlaceType.mainClassRoom:
                        sb.Append(curClass.GetName());
                        break;
                    case CoursePlaceType.facility when course.FacilityConfigs != null && course.FacilityConfigs.Length > 0:
                        sb.Append(course.FacilityConfigs[0].FacilityType.FacilityTypeBlock.GetText());
                        break;
                    default:
                        sb.Append(Framework.I18nMgr.GetText("授课区域"));
                        break;
                }

                var description = Framework.I18nMgr.GetFormartText("无法上课事件圈描述", "没有找到或无法到达{0}，课程不能正常进行，请建造更多的设施或者满足课程要求。", sb.ToString());
                eventCircle.descriptionI18n = I18nText.NewRawValue(description);
                var memoryLinks = new CharacterBehaviour.MemoryLink[]
                {
                    new CharacterBehaviour.MemoryLink(curClass, "class"),
                    new CharacterBehaviour.MemoryLink(lessonSlot, "lesson")
                };
                // The circle is placed at the class's own facility and linked to both the class
                // and the slot.
                eventCircle.SetData(PlaceFinderTools.FindPlaceByFacility.CreatePlaceByFacility(curClass.MapFacility), characters, memoryLinks);
            }
            else
            {
                // The preview is refreshed after a start so category previews account for the
                // lesson now running.
                StartLesson(lessonStateContext, facility, course, teacher, students);
                RefreshPreviewCourseList(curClass, true);
            }
        }

        private void AddDefaultStudentBehaviour(CharacterEntity characterEntity)
        {
            // A behaviour id of 0 means none is configured, and students are left alone.
            if (CourseConfig.DefaultStudentBehaviour != 0)
            {
                characterEntity.AddBehaviourById(CourseConfig.DefaultStudentBehaviour, null, -1f, -1f);
            }
        }

        private void RemoveDefaultStudentBehaviour(CharacterEntity characterEntity)
        {
            if (CourseConfig.DefaultStudentBehaviour != 0)
            {
                characterEntity.RemoveBehaviourById(CourseConfig.DefaultStudentBehaviour);
            }
        }

        private void AddDefaultStudentBehaviours(OrganizationalNs.Class curClass)
        {
            foreach (var characterEntity in curClass.ClassMember.Characters)
            {
                AddDefaultStudentBehaviour(characterEntity);
            }
        }

        private void RemoveDefaultStudentBehaviours(OrganizationalNs.Class curClass)
        {
            foreach (var characterEntity in curClass.ClassMember.Characters)
            {
                RemoveDefaultStudentBehaviour(characterEntity);
            }
        }

        public void StopLessonByLessonSlot(LessonSlot lessonSlot, bool isNormalEnd = false)
        {
            if (!TryGetLessonStataContextByLessonSlot(lessonSlot, out var lessonStateContext))
            {
                return;
            }

            StopLesson(lessonStateContext,isNormalEnd);
        }
        /// <summary>
        /// Ends whatever the context represents and returns it to the pool. The dictionary entry is
        /// removed first, so the class is free even when the cleanup throws. The context must not
        /// be used after this call.
        /// </summary>
        public void StopLesson(LessonStateContext lessonStateContext, bool isNormalEnd = false)
        {
            if (lessonStateContext.CurClass != null)
            {
                lessonStateContextDict.Remove(lessonStateContext.CurClass);
            }

            try
            {
                switch (lessonStateContext.State)
                {
                    case LessonState.NormalLesson:
                        // A running lesson is ended through the Lesson overload, passing the
                        // normal-end flag on.
                        StopLesson(lessonStateContext.Lesson, isNormalEnd);
                        break;
                    case LessonState.NoStudent:
                        break;
                    case LessonState.NoCourse:
                        // NoCourse contexts gave students the default behaviour in StartLesson, so
                        // it is taken back here.
                        RemoveDefaultStudentBehaviours(lessonStateContext.CurClass);
                        break;
                    case LessonState.NoFacility:
                    case LessonState.FacilityNotOpen:
                        // Failed-facility contexts may hold the event circle opened in
                        // StartLesson; it is closed when present.
                        if (lessonStateContext.EventCircleInstanceV2)
                        {
                            lessonStateContext.EventCircleInstanceV2.Close();
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            LessonStateContext.Recycle(lessonStateContext);
        }

        /// <summary>
        /// Ends a running lesson. It clears the facility override, ends the course, drops the
        /// teacher mapping and, for consumable courses or layer 1, resets the layer. It then
        /// refreshes the preview with checkToStartLesson false and raises OnEndLesson. Null is
        /// ignored.
        /// </summary>
        public void StopLesson(Lesson? lesson, bool isNormalEnd)
        {
            if (lesson == null)
            {
                return;
            }

            if (lesson.MapFacility != null)
                lesson.MapFacility.SetOverrideState(null);
            try
            {
                lesson.EndCourse(isNormalEnd);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (lesson.Teacher != null)
            {
                teacherLessonDict.Remove(lesson.Teacher);
            }

            // Consumable courses and anything on layer 1 are reset after their lesson, so they
            // apply to one lesson only.
            if (lesson.Course.Consumables || lesson.LessonSlotLayer.LayerIndex == 1)
            {
                lesson.LessonSlotLayer.SetDefault(true, false, false);
            }

            try
            {
                // false here keeps the preview refresh from starting lessons while one is being
                // stopped.
                RefreshPreviewCourseList(lesson.CurClass, false);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            OnEndLesson?.Invoke(lesson);
        }

        /// <summary>
        /// Recomputes every class's preview immediately, allowing lesson starts.
        /// </summary>
        public void RefreshAllClassPreviewCourseList()
        {
            foreach (var curClass in Module<OrganizationModule>.Instance.ClassSubModule.ClassList)
            {
                RefreshPreviewCourseList(curClass, true);
            }
        }

        /// <summary>
        /// Resolves each category slot into a concrete PreviewCourse by simulating the class's
        /// students in teaching order. The order is the current slot if a lesson is running, then
        /// the rest of this week, then earlier slots as next week's. Layers whose preview changed
        /// get their teacher and facility re-checked and, if needed, re-picked. checkToStartLesson
        /// is passed to those setters.
        /// </summary>
        private void RefreshPreviewCourseList(OrganizationalNs.Class curClass, bool checkToStartLesson)
        {
            if (!TryGetClassLessonPlanFromClass(curClass, out var classLessonPlan))
            {
                return;
            }

            var nextIndex = NextLessonSlotIndex;
            var curIndex = CurLessonSlotNumber;
            var members = curClass.GetAllStudents();
            // With no students every preview is cleared and nothing else runs.
            if (members.Count <= 0)
            {
                foreach (var lessonSlot in classLessonPlan.LessonSlots)
                {
                    foreach (var layer in lessonSlot.Layers)
                    {
                        layer.PreviewCourse = null;
                    }
                }

                return;
            }

            using var scope = PreviewClass.CreatePreviewClass(members, out var previewClass);
            var totalQuotaCount = classLessonPlan.LessonSlots.Length;
            // When no slot is left this week (-1), the first loop is skipped and every slot is
            // handled as next week's.
            int startIndex = nextIndex == -1 ? totalQuotaCount : nextIndex;

            var inLessonTime = InLessonTime;
            if (inLessonTime)
            {
                // The running lesson is fed into the simulation first, but its own preview is not
                // recomputed.
                var lessonSlot = classLessonPlan.LessonSlots[curIndex];
                previewClass.AddLesson(lessonSlot.ActiveLayer);
            }

            using var _ = CollectionPool.GetCollectionScope(out List<LessonSlot.Layer> changedLayers);
            for (int i = startIndex; i < totalQuotaCount; i++)
            {
                var lessonSlot = classLessonPlan.LessonSlots[i];
                var oldValue = lessonSlot.ActiveLayer.PreviewCourse;
                // Previews of every layer are cleared; only the active layer gets a new one, and
                // only if it is a category.
                foreach (var layer in lessonSlot.Layers)
                {
                    layer.PreviewCourse = null;
                }

                var activeLayer = lessonSlot.ActiveLayer;
                if (activeLayer.IsSet && activeLayer.IsCategory)
                {
                    activeLayer.PreviewCourse = previewClass.GetCategoryCourseByClass(activeLayer);
                    if (activeLayer.PreviewCourse != oldValue)
                    {
                        changedLayers.Add(activeLayer);
                    }

                    // Each resolved lesson is added to the simulation, so progress carries into
                    // later slots of the same category.
                    previewClass.AddLesson(activeLayer);
                }
            }

            // Covers slot 0 up to the current slot, plus that slot too when no lesson is running.
            // Example at scheduleIndex 3 with N slots per day on day 1: nextIndex is N+2 and
            // curIndex is N+1. The first loop ran N+2 to the end, and this loop runs 0 to N+1, so
            // the just-finished slot is previewed as next week's.
            var length = curIndex + (inLessonTime ? 0 : 1);
            length = Mathf.Min(length, classLessonPlan.LessonSlots.Length);
            for (int i = 0; i < length; i++)
            {
                var lessonSlot = classLessonPlan.LessonSlots[i];
                var oldValue = lessonSlot.ActiveLayer.PreviewCourse;
                foreach (var layer in lessonSlot.Layers)
                {
                    layer.PreviewCourse = null;
                }

                var activeLayer = lessonSlot.ActiveLayer;
                if (activeLayer.IsSet && activeLayer.IsCategory)
                {
                    activeLayer.PreviewCourse = previewClass.GetCategoryCourseByClass(activeLayer);
                    if (activeLayer.PreviewCourse != oldValue)
                    {
                        changedLayers.Add(activeLayer);
                    }

                    previewClass.AddLesson(activeLayer);
                }
            }

            foreach (var lessonSlotLayer in changedLayers)
            {
                var curSelectedCourse = lessonSlotLayer.PreviewCourse;
                if (curSelectedCourse == null)
                {
                    continue;
                }

                var teacher = lessonSlotLayer.GetTeacher(curSelectedCourse);
                // The teacher is replaced only for teacher-taught courses whose current teacher
                // fails IsValidTeacher; the best free teacher may be null.
                if (curSelectedCourse.courseTeacherType == CourseTeacherType.teacher && !IsValidTeacher(teacher, curSelectedCourse))
                {
                    lessonSlotLayer.SetTeacher(FindBestTeacherByLessonSlot(lessonSlotLayer), checkToStartLesson);
                }

                var mapFacility = lessonSlotLayer.GetFacility(curSelectedCourse);
                switch (curSelectedCourse.placeType)
                {
                    // Main-classroom courses take no designated facility, so any leftover one is
                    // cleared.
                    case CoursePlaceType.mainClassRoom:
                        if (mapFacility != null)
                        {
                            lessonSlotLayer.SetFacility(null, checkToStartLesson);
                        }

                        continue;
                    case CoursePlaceType.facility:
                    {
                        // A facility that still meets the course's requirements is kept; otherwise
                        // the best free one is chosen.
                        if (IsValidFacility(mapFacility, curSelectedCourse))
                            continue;

                        lessonSlotLayer.SetFacility(FindBestFacilityByLessonSlot(lessonSlotLayer, curSelectedCourse), checkToStartLesson);
                        break;
                    }
                    case CoursePlaceType.outside:
                    case CoursePlaceType.any:
                    case CoursePlaceType.club:
                        lessonSlotLayer.SetFacility(null, checkToStartLesson);
                        break;
                }
            }
        }

        /// <summary>
        /// True when the facility matches a configured facility type, its owner's star rank meets
        /// that config's level, and the furniture rule holds. When the config needs furniture, the
        /// facility must contain its furniture type and, if UseFurnitureId is set, also that
        /// furniture id. A course without facility configs accepts none.
        /// </summary>
        private bool IsValidFacility(MapFacility? facility, Course course)
        {
            if (facility == null)
            {
                return false;
            }

            var facilityConfigs = course.FacilityConfigs;
            if (facilityConfigs.IsNullOrEmpty())
            {
                return false;
            }

            for (int i = 0; i < course.FacilityConfigs.Length; i++)
            {
                var courseFacilityConfig = course.FacilityConfigs[i];
                if (facility.Facility.facilityType != courseFacilityConfig.FacilityType)
                {
                    continue;
                }

                if (facility.Owner == null || facility.Owner.StarRank < courseFacilityConfig.FacilityLevel)
                {
                    continue;
                }

                if (!courseFacilityConfig.NeedFurniture)
                {
                    return true;
                }

                if ((!courseFacilityConfig.UseFurnitureId || facility.ContainsFurnitureWithId(courseFacilityConfig.FurnitureId)) && facility.ContainsFurnitureWithType(courseFacilityConfig.FurnitureType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The teacher must hold a Teacher job of the course's category and pass CheckCertificate.
        /// </summary>
        private bool IsValidTeacher(CharacterEntity teacher, Course course)
        {
            if (teacher == null)
            {
                return false;
            }

            if (teacher.Job is not Teacher teacherJob)
            {
                return false;
            }

            if (teacherJob.CategoryType != course.categoryType)
            {
                return false;
            }

            if (!CheckCertificate(course, teacher))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 下个课程，可能为null
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        public Course? GetNextCourse(Course course)
        {
            // Next course in the category list after this one. It returns null when the course is
            // not in the list or is the last one.
            var courses = GetCourseListFromCatgory(course.categoryType);
            int index = courses.IndexOf(course);
            if (index < 0)
            {
                return null;
            }

            index++;
            if (index >= courses.Count)
            {
                return null;
            }

            return courses[index];
        }

        /// <summary>
        /// Walks the category's courses and advances while the class has finished the current one
        /// (progress at least 1) and the next one is unlocked. Example: for [A, B, C] with A
        /// finished and B unlocked and half done, it returns B; with B locked it returns A. It
        /// returns the last course once all earlier ones are finished, and null for an empty
        /// category.
        /// </summary>
        public Course GetCategoryCourseByClass(OrganizationalNs.Class curClass, CategoryType categoryType)
        {
            List<Course> courseList = GetCourseListFromCatgory(categoryType);
            if (courseList == null || courseList.Count == 0)
            {
                return null;
            }

            int index = 0;
            foreach (var course in courseList)
            {
                var value = curClass.GetCourseProgress(course);
                int nextIndex = index + 1;
                if (nextIndex >= courseList.Count)
                {
                    break;
                }

                var nextCourse = courseList[nextIndex]; //下个课程

                //课程已经完成，且下个课程存在且已解锁
                if (value >= 1f && CheckCourseIsUnlock(nextCourse))
                {
                    index++;
                }
                else
                {
                    break;
                }
            }

            return courseList[index];
        }

        /// <summary>
        /// Stricter variant that returns null as soon as a course up to the class's current
        /// position is locked. It also returns null when the walk reaches the last course. Example:
        /// for [A, B] with A finished, A is passed over and the walk reaches B, the last entry, so
        /// the result is null; with A at 0.5 the result is A.
        /// </summary>
        public Course? GetCategoryCourseByClassUnsafe(OrganizationalNs.Class curClass, CategoryType categoryType)
        {
            List<Course> courseList = GetCourseListFromCatgory(categoryType);
            if (courseList == null || courseList.Count == 0)
            {
                return null;
            }

            int index = 0;

            foreach (var course in courseList)
            {
                if (!CheckCourseIsUnlock(course))
                {
                    return null;
                }

                var value = curClass.GetCourseProgress(course);
                int nextIndex = index + 1;
                if (nextIndex >= courseList.Count)
                {
                    return null;
                }

                if (value >= 1f)
                {
                    index++;
                }
                else
                {
                    return course;
                }
            }

            return courseList[index];
        }

        /// <summary>
        /// 获取学生知识学习类别的课程
        /// </summary>
        /// <param name="student"></param>
        /// <param name="categoryType"></param>
        /// <returns></returns>
        public Course GetStudentStudyCategoryCourse(Student student, CategoryType categoryType)
        {
            // Same walk as the class variant but on the student's knowledge progress, where
            // missing progress counts as 0. It returns the first unfinished course among all but
            // the last, and null when the walk reaches the last entry.
            List<Course> courseList = GetCourseListFromCatgory(categoryType);
            if (courseList == null || courseList.Count == 0)
            {
                return null;
            }

            int index = 0;
            foreach (var course in courseList)
            {
                var value = student.GetKnowledgeProgress(course)?.Progress ?? 0f;

                int nextIndex = index + 1;
                if (nextIndex >= courseList.Count)
                {
                    return null;
                }

                if (value >= 1f)
                {
                    index++;
                }
                else
                {
                    return courseList[index];
                }
            }

            return courseList[index];
        }

        /// <summary>
        /// Appends the class's unfinished courses of the category to courses, starting at the first
        /// unfinished one. hasCurrent false leaves that first one out. The walk stops at the first
        /// locked course unless hasUnlock is true. Example: for [A finished, B 0.3, C, D locked],
        /// the defaults add B and C, and hasCurrent false adds only C. The other category adds
        /// nothing, and the list is not cleared first.
        /// </summary>
        public void GetNextCategoryCoursesByClass(OrganizationalNs.Class curClass, CategoryType categoryType, List<Course> courses, bool hasUnlock = false, bool hasCurrent = true)
        {
            if (categoryType == CategoryType.other)
            {
                return;
            }

            List<Course> courseList = GetCourseListFromCatgory(categoryType);
            if (courseList == null || courseList.Count == 0)
            {
                return;
            }

            bool existedLocked = false;
            bool existedNextCourse = false;

            foreach (var course in courseList)
            {
                if (!CheckCourseIsUnlock(course.Id))
                {
                    existedLocked = true;
                }

                if (existedLocked && !hasUnlock)
                {
                    return;
                }

                var value = curClass.GetCourseProgress(course);
                if (existedNextCourse || !(value >= 1f))
                {
                    if (!existedNextCourse && !hasCurrent)
                    {
                        existedNextCourse = true;
                    }
                    else
                    {
                        existedNextCourse = true;
                        courses.Add(course);
                    }
                }
            }
        }

        public bool TryGetCourse(long id, out Course course)
        {
            // The config is loaded on demand because these lookups can run before OnLoad has set
            // it.
            if (courseConfig == null)
            {
                courseConfig = GetConfig<CourseConfig>();
            }

            return courseConfig!.TryGetCourse(id, out course);
        }

        public Course GetCourse(long id)
        {
            if (courseConfig == null)
            {
                courseConfig = GetConfig<CourseConfig>();
            }

            courseConfig!.TryGetCourse(id, out var course);
            return course;
        }

        public List<Course> GetCourseListFromCatgory(CategoryType categoryType)
        {
            if (courseConfig == null)
            {
                courseConfig = GetConfig<CourseConfig>();
            }

            return courseConfig.GetCourseListFromCatgory(categoryType);
        }

        /// <summary>
        /// Removes the unlock and resets every layer of every plan that designated this course with
        /// SetDefault(true, true, true). Category layers that would resolve to it are left as they
        /// are. Courses that were not unlocked cause no change and no event.
        /// </summary>
        public void RelockCourse(Course item)
        {
            if (item == null)
            {
                return;
            }

            if (!unlockCourses.Remove(item.Id))
                return;
            OnCourseCountChanged?.Invoke();
            foreach (var (curClass, classLessonPlan) in classLessonPlans)
            {
                foreach (var lessonSlot in classLessonPlan.LessonSlots)
                {
                    foreach (var lessonSlotLayer in lessonSlot.Layers)
                    {
                        if (lessonSlotLayer.DesignatedCourse == item)
                        {
                            lessonSlotLayer.SetDefault(true, true, true);
                        }
                    }
                }
            }
        }

        public void RelockCourse(long id)
        {
            if (!TryGetCourse(id, out var course))
            {
                return;
            }

            RelockCourse(course);
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void UnlockCourse(long id, bool redPoint = false,I_GameContentSources sources = null)
        {
            if (!TryGetCourse(id, out var course))
            {
                return;
            }

            UnlockCourse(course, redPoint, sources);
        }

        /// <summary>
        /// Unlocks a course once; repeats return early without events. The content sources are
        /// stored on the course. Outside archive loading, every class is marked so locked slots and
        /// previews update.
        /// </summary>
        public void UnlockCourse(Course unlockSubject, bool redPoint = false, I_GameContentSources sources = null)
        {
            if (unlockSubject == null)
            {
                return;
            }

            if (!unlockCourses.TryAdd(unlockSubject.Id, unlockSubject))
            {
                return;
            }

            unlockSubject.sources = sources;
            // Red points are added only for visible courses that are in stock (non-consumables
            // report -1, which passes) and not of type other.
            if (redPoint && !unlockSubject.HideInCourseList && GetCourseCount(unlockSubject) != 0 && unlockSubject.courseType != CourseType.other)
            {
                RedPointHelper.AddUnqiueRedPointPrompt(Singleton<RedPointManager>.Instance, "ClassSchedule.Course.{0}", unlockSubject.Id);
            }

            if (!Singleton<GameLoadingManager>.Instance.IsLoadingOrProcessArchive)
            {
                DirtyAllClassLessonPlan();
            }

            OnCourseCountChanged?.Invoke();
        }

        /// <summary>
        /// Puts the default club course on the basic layer of every Club slot. Plans are created
        /// for classes that lack one. A failure on one slot is logged and the loop continues.
        /// </summary>
        private void OnUnlockClubFunction()
        {
            var defaultClubCourse = GetCourse(courseConfig.DefaultClubCourseId)!;
            foreach (var curClass in Module<OrganizationModule>.Instance.ClassSubModule.ClassList)
            {
                var classLessonSlots = GetClassLessonPlanFromClass(curClass)!.LessonSlots;
                for (int i = 0; i < classLessonSlots.Length; i++)
                {
                    var classLessonSlot = classLessonSlots[i];
                    if (classLessonSlot.SlotType != ClassLessonSlotMask.Club)
                    {
                        continue;
                    }

                    try
                    {
                        classLessonSlot.BasicLayer.SetCourse(defaultClubCourse);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Unlocked means present in unlockCourses; null courses count as locked.
        /// </summary>
        public bool CheckCourseIsUnlock(long id)
        {
            return unlockCourses.TryGetValue(id, out var course);
        }

        public bool CheckCourseIsUnlock(Course course)
        {
            if (course is null)
            {
                return false;
            }

            return unlockCourses.ContainsKey(course.Id);
        }

        /// <summary>
        /// Drains the dirty sets in order: full plan first, then course state, then preview.
        /// RefreshDirtyClassPlan removes the classes it handled from the other two sets, so they
        /// are not refreshed twice. OnLessonSchedulesChanged fires at most once per frame.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            bool changed = false;
            if (classLessonPlanDirty.Count > 0)
            {
                RefreshDirtyClassPlan();
                changed = true;
            }

            if (classCourseStateDirty.Count > 0)
            {
                RefreshCourseStates();
                changed = true;
            }

            if (classLessonPreviewDirty.Count > 0)
            {
                RefreshDirtyClassLessonCount();
                changed = true;
            }

            if (changed)
            {
                OnLessonSchedulesChanged?.Invoke();
            }
        }


        /// <summary>
        /// Recomputes previews for marked classes with lesson starts allowed. The set is iterated
        /// as a pooled copy and cleared afterwards.
        /// </summary>
        private void RefreshDirtyClassLessonCount()
        {
            using var scope = classLessonPreviewDirty.ToPoolListScope(out List<OrganizationalNs.Class> cacheList);
            foreach (var curClass in cacheList)
            {
                RefreshPreviewCourseList(curClass, true);
                OnClassLessonPreviewChanged?.Invoke(curClass);
            }

            classLessonPreviewDirty.Clear();
            OnAnyClassLessonPreviewChanged?.Invoke();
        }

        /// <summary>
        /// Returns the class's plan, creating the default one on first request; a class that tests
        /// false gives null. Callers that must not create plans use TryGetClassLessonPlanFromClass.
        /// </summary>
        public ClassLessonPlan? GetClassLessonPlanFromClass(OrganizationalNs.Class? curClass)
        {
            if (!curClass)
            {
                return null;
            }

            if (classLessonPlans.TryGetValue(curClass, out var classLessonPlan))
            {
                return classLessonPlan;
            }

            InitClassLessonPlan(curClass);
            return classLessonPlans[curClass];
        }

        public bool TryGetClassLessonPlanFromClass(OrganizationalNs.Class? curClass, out ClassLessonPlan classLessonPlan)
        {
            if (!curClass)
            {
                classLessonPlan = null;
                return false;
            }

            return classLessonPlans.TryGetValue(curClass, out classLessonPlan);
        }

        /// <summary>
        /// 课时如果是无限用的，那么就返回-1
        /// </summary>
        /// <returns></returns>
        public int GetCourseCount(long courseId)
        {
            // Unknown course ids report 0.
            if (TryGetCourse(courseId, out var course))
            {
                return GetCourseCount(course);
            }

            return 0;
        }

        /// <summary>
        /// 课时如果是无限用的，那么就返回-1
        /// </summary>
        /// <returns></returns>
        public int GetCourseCount(Course course)
        {
            // -1 means unlimited: courses of type other and all non-consumables. Consumables
            // report their stock, or 0 when the entry is missing.
            if (course is null)
            {
                return 0;
            }

            if (course.courseType is CourseType.other)
            {
                return -1;
            }

            if (!course.Consumables)
                return -1;
            if (courseCountDict.TryGetValue(course.Id, out int oldValue))
            {
                return oldValue;
            }

            return 0;
        }

        /// <summary>
        /// Counts the students' target majors and reports the most common one and the student who
        /// last raised its count. Ties go to whichever major reached the top count last because of
        /// &gt;=. Example: majors X, Y, X, Y pick Y. Null entries and non-students are skipped.
        /// </summary>
        public bool TryGetMaxMajor(List<CharacterEntity> characterEntities, out CharacterEntity characterEntity, out MajorNs.TargetMajorItem targetMajorItem)
        {
            int maxValue = 0;
            characterEntity = null;
            targetMajorItem = null;
            if (characterEntities.Count <= 0)
            {
                return false;
            }

            using var scope = CollectionPool.GetCollectionScope(out Dictionary<MajorNs.TargetMajorItem, int> majorMap);
            foreach (var c in characterEntities)
            {
                if (c == null)
                {
                    continue;
                }

                var stuJob = c.Job as CharacterNs.Student;
                var targetMajor = stuJob?.TargetMajor;
                if (targetMajor != null)
                {
                    majorMap.TryGetValue(targetMajor, out int count);
                    count++;
                    majorMap[targetMajor] = count;
                    if (count >= maxValue)
                    {
                        maxValue = count;
                        characterEntity = c;
                        targetMajorItem = targetMajor;
                    }
                }
            }

            return targetMajorItem != null;
        }

        /// <summary>
        /// True as soon as one non-null student has a target major.
        /// </summary>
        public bool HasTargetMajor(List<CharacterEntity> characterEntities)
        {
            if (characterEntities.Count <= 0)
            {
                return false;
            }

            foreach (var characterEntity in characterEntities)
            {
                if (characterEntity == null)
                {
                    continue;
                }

                var stuJob = characterEntity.Job as CharacterNs.Student;
                var targetMajor = stuJob?.TargetMajor;
                if (targetMajor != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same tie rule as TryGetMaxMajor, then appends every member with that major to
        /// characterEntities without clearing it first. Every member's Job must be a Student,
        /// because the cast result is dereferenced directly.
        /// </summary>
        public void GetMaxMajorAndStudents(OrganizationalNs.Class curClass, out MajorNs.TargetMajorItem targetMajorItem, List<CharacterEntity> characterEntities)
        {
            int maxValue = 0;
            targetMajorItem = null;
            if (curClass.ClassMember.Characters.Count <= 0)
            {
                targetMajorItem = null;
                return;
            }

            var majorMap = new Dictionary<MajorNs.TargetMajorItem, int>();
            foreach (var c in curClass.ClassMember.Characters)
            {
                var targetMajor = (c.Job as CharacterNs.Student)!.TargetMajor;
                if (targetMajor != null)
                {
                    majorMap.TryGetValue(targetMajor, out int count);
                    count++;
                    majorMap[targetMajor] = count;
                    if (count >= maxValue)
                    {
                        maxValue = count;
                        targetMajorItem = targetMajor;
                    }
                }
            }

            foreach (var c in curClass.ClassMember.Characters)
            {
                var targetMajor = (c.Job as CharacterNs.Student)!.TargetMajor;
                if (targetMajor == null)
                {
                    continue;
                }

                if (targetMajor == targetMajorItem)
                    characterEntities.Add(c);
            }
        }

        public bool TryGetMaxMajor(OrganizationalNs.Class curClass, out CharacterEntity characterEntity, out MajorNs.TargetMajorItem targetMajorItem)
        {
            return TryGetMaxMajor(curClass.ClassMember.Characters, out characterEntity, out targetMajorItem);
        }


        /// <summary>
        /// 尝试自动规划班级授课，使其最大程度的学习学生们的专业知识
        /// </summary>
        /// <param name="curClass"></param>
        public void AutoClassLessonPlan(OrganizationalNs.Class curClass)
        {
            // Needs members and at least one target major. The plan is built from that major's
            // category points, with the other classes passed along so categories spread across
            // classes at the same slot. Only Normal slots are copied into their basic layer.
            if (curClass.ClassMember.MemberCount <= 0)
            {
                return;
            }

            if (TryGetMaxMajor(curClass, out CharacterEntity maxCharacter, out MajorNs.TargetMajorItem maxMajor) == false)
            {
                return;
            }

            var classLessonPlan = GetClassLessonPlanFromClass(curClass);
            ClassLessonAutoPlan classLessonAutoPlan = new ClassLessonAutoPlan();

            using var scope = CollectionPool.GetCollectionScope(out List<OrganizationalNs.Class> checkList);
            checkList.AddRange(Module<OrganizationModule>.Instance.ClassSubModule.ClassList);
            checkList.Remove(curClass);
            CreateAutoPlan(curClass, checkList, maxMajor.CourseCategoryPoint, classLessonAutoPlan);

            for (int i = 0; i < classLessonPlan.LessonSlots.Length; i++)
            {
                var classLessonSlot = classLessonPlan.LessonSlots[i];
                if (classLessonSlot.SlotType != ClassLessonSlotMask.Normal)
                    continue;

                // hasCategory is true when the active layer was not a category before.
                var hasCategory = !classLessonSlot.ActiveLayer.IsCategory;
                var oldCategoryType = classLessonSlot.ActiveLayer.CategoryType;
                var simpleClassCourseState = classLessonAutoPlan.SimpleLessonSlots[i];
                classLessonSlot.BasicLayer.FromSimpleLessonSlot(simpleClassCourseState);
                // OnConfigCourse fires only when a slot that was not a category becomes one with a
                // type different from its old CategoryType.
                if (hasCategory && classLessonSlot.ActiveLayer.IsCategory && oldCategoryType != classLessonSlot.ActiveLayer.CategoryType)
                {
                    NotifyOnConfigCourse(classLessonSlot.ActiveLayer.CategoryType, i);
                }
            }
        }

        /// <summary>
        /// These raisers let other code fire the module's events, which can only be invoked from
        /// inside this class.
        /// </summary>
        public void NotifyOnConfigCourse(CategoryType categoryType, int slotIndex)
        {
            OnConfigCourse?.Invoke(categoryType, slotIndex);
        }

        public void NotifySlotCourseChanged(LessonSlot lessonSlot)
        {
            OnSlotCourseChanged?.Invoke(lessonSlot);
        }

        public void NotifySlotTeacherChanged(LessonSlot lessonSlot)
        {
            OnSlotTeacherChanged?.Invoke(lessonSlot);
        }

        public void NotifySlotFacilityChanged(LessonSlot lessonSlot)
        {
            OnSlotFacilityChanged?.Invoke(lessonSlot);
        }

        /// <summary>
        /// Builds the ordered category list, resets the template slots, then allocates categories,
        /// facilities and teachers into classLessonAutoPlan.
        /// </summary>
        public void CreateAutoPlan(OrganizationalNs.Class curClass, List<OrganizationalNs.Class> checkList, CourseCategoryPoint courseCategoryPoint, ClassLessonAutoPlan classLessonAutoPlan)
        {
            using var scope = CollectionPool.GetCollectionScope(out List<CategoryType> categoryTypes);
            CreateCategoryList(checkList, courseCategoryPoint, categoryTypes);

            //初始化SimpleClassCourseState
            InitClassSimpleLessonSlot(classLessonAutoPlan);

            //目前的AllocationCategoriesV2只会计算当前班级
            //所以checkList应该已经没有作用了，应该都需要更新，但是都还要小心
            AllocationCategoriesV2(categoryTypes, curClass, checkList, classLessonAutoPlan);
        }

        /// <summary>
        /// Writes the category list into Normal slots in order, stopping when either runs out. It
        /// then walks one full week from the current or next slot, wrapping around. For each slot
        /// it resolves the concrete course through a simulated class, then picks the best free
        /// facility and the best teacher that meets the required ability. Results are fed back into
        /// the simulation.
        /// </summary>
        private void AllocationCategoriesV2(List<CategoryType> categoryTypes, OrganizationalNs.Class curClass
            , List<OrganizationalNs.Class> checkList, ClassLessonAutoPlan classLessonAutoPlan)
        {
            var classCategoryResultLessonSlots = classLessonAutoPlan.SimpleLessonSlots;
            //初始化运算用的临时班级，是由已知学生组装而成的虚拟班级
            using var scope = PreviewClass.CreatePreviewClass(curClass.ClassMember.GetMembers(), out PreviewClass previewClass);
            CourseCategoryPoint slotPoint = new CourseCategoryPoint();
            //计算课程学科应该放在哪个位置
            for (int i = 0, j = 0; i < classCategoryResultLessonSlots.Length && j < categoryTypes.Count; i++)
            {
                var simpleLessonSlot = classCategoryResultLessonSlots[i];
                if (simpleLessonSlot.SlotType == ClassLessonSlotMask.Normal)
                {
                    var curCategory = categoryTypes[j];
                    simpleLessonSlot.CategoryType = curCategory;
                    simpleLessonSlot.IsSet = true;
                    simpleLessonSlot.IsCategory = true;
                    classCategoryResultLessonSlots[i] = simpleLessonSlot;
                    slotPoint.Add(curCategory);
                    j++;
                }
            }

            //根据当前阶段和设施游玩度计算出最强教师
            int totalQuotaCount = classCategoryResultLessonSlots.Length;
            var nextIndex = NextLessonSlotIndex;
            var curIndex = CurLessonSlotNumber;
            var inLessonTime = InLessonTime;
            // During a lesson the walk starts at the current slot, so it is replanned too. When no
            // slot is left this week, it starts at the end and every slot counts as next week's.
            int startIndex = inLessonTime ? curIndex : nextIndex == -1 ? totalQuotaCount : nextIndex;
            int endIndex = startIndex + totalQuotaCount;
            var targetPoint = slotPoint;
            for (int i = startIndex; i < endIndex; i++)
            {
                // Indices at or past totalQuotaCount wrap back to the start and count as week 1.
                // Example: with total T and start s, slot index i-T is handled for i >= T.
                int curDasy = i % totalQuotaCount;
                if (curDasy == 0)
                {
                    targetPoint = slotPoint;
                }

                int week = i / totalQuotaCount;
                var simpleLessonSlot = classCategoryResultLessonSlots[curDasy];
                if (simpleLessonSlot.SlotType != ClassLessonSlotMask.Normal || !simpleLessonSlot.IsSet)
                {
                    continue;
                }

                var courseCategoryType = simpleLessonSlot.CategoryType;
                // numberRemaining is this category's count before this slot takes one.
                int numberRemaining = targetPoint[courseCategoryType];
                targetPoint[courseCategoryType] = Mathf.Max(numberRemaining - 1);
                var course = previewClass.GetCategoryCourseByClass(courseCategoryType);
                if (course == null)
                {
                    continue;
                }

                var curMapFacility = curClass.MapFacility;
                simpleLessonSlot.DesignatedFacility = null;
                if (course.placeType == CoursePlaceType.facility)
                {
                    curMapFacility = FindBestFacilityByLessonSlot(curClass, course, simpleLessonSlot.SlotIndex);
                    simpleLessonSlot.DesignatedFacility = curMapFacility;
                }

                CharacterEntity curTeacher = null;
                simpleLessonSlot.DesignatedTeacher = null;
                if (course.courseTeacherType == CourseTeacherType.teacher)
                {
                    var efficiency = curMapFacility?.Owner?.efficiency ?? 1f;

                    // Required ability is computed for the class's grid level plus the week
                    // offset, with the remaining count and the facility owner's efficiency (1 when
                    // there is no owner).
                    var minTeacherNeeded = GetClassLessonPlanFromClass(curClass).CourseState.GetRequiredAbility(courseCategoryType, curClass.gridLevel + week, numberRemaining, efficiency);
                    curTeacher = FindBestTeacherByCourseV2(curClass, course, simpleLessonSlot.SlotIndex, minTeacherNeeded, false);
                    if (curTeacher == null) //放宽要求，找不到就无论
                    {
                        // If no free teacher meets the requirement, any free teacher of the
                        // category is accepted.
                        curTeacher = FindBestTeacherByCourseV2(curClass, course, simpleLessonSlot.SlotIndex, 0, false);
                    }

                    simpleLessonSlot.DesignatedTeacher = curTeacher;
                }

                classCategoryResultLessonSlots[curDasy] = simpleLessonSlot;
                // The chosen teacher, course and facility are added to the simulation, so the next
                // slot of this category resolves further along.
                previewClass.AddLesson(curTeacher, course, curMapFacility);
            }
        }

        private void InitClassSimpleLessonSlot(ClassLessonAutoPlan classLessonAutoPlan)
        {
            //初始化SimpleClassCourseState
            for (int i = 0; i < 5; i++)
            {
                // Sets up each day of the template: position 0 is Matin with the default course,
                // the last position is an empty Club slot, and the rest are empty Normal slots.
                var slotsByDay = classLessonAutoPlan.GetLessonSlotsByDay(i);
                for (int j = 0; j < slotsByDay.Length; j++)
                {
                    var simpleLessonSlot = slotsByDay[i];
                    if (j == 0)
                    {
                        simpleLessonSlot.SlotType = ClassLessonSlotMask.Matin;
                        simpleLessonSlot.IsSet = true;
                        simpleLessonSlot.IsCategory = false;
                        simpleLessonSlot.DesignatedCourse = defaultMatin;
                        simpleLessonSlot.DesignatedFacility = null;
                        simpleLessonSlot.DesignatedTeacher = null;
                        simpleLessonSlot.CategoryType = defaultMatin.categoryType;
                    }
                    else if (j == slotsByDay.Length - 1)
                    {
                        simpleLessonSlot = new SimpleLessonSlot();
                        simpleLessonSlot.SlotType = ClassLessonSlotMask.Club;
                    }
                    else
                    {
                        simpleLessonSlot = new SimpleLessonSlot();
                        simpleLessonSlot.SlotType = ClassLessonSlotMask.Normal;
                    }

                    // SlotIndex follows the same day * LessonSlotCountInOneDay + position layout
                    // as the class plan, so it can index other classes' slots.
                    simpleLessonSlot.Day = i;
                    simpleLessonSlot.Index = j;
                    simpleLessonSlot.SlotIndex = i * ClassLessonPlan.LessonSlotCountInOneDay + j;
                    slotsByDay[j] = simpleLessonSlot;
                }
            }
        }

        /// <summary>
        /// 创建CategoryList，内部包含了每个自动生成的学科
        /// </summary>
        /// <param name="checkList"></param>
        /// <param name="courseCategoryPoint"></param>
        /// <param name="res"></param>
        public void CreateCategoryList(List<OrganizationalNs.Class> checkList, CourseCategoryPoint courseCategoryPoint, List<CategoryType> res)
        {
            // Produces one category per point in an order that avoids categories that other
            // classes already teach at the same slot. Each score starts at share * 0.5 + 10000 and
            // drops by 1 - share per pick. Because of the 10000 offset, the usage factor between 1
            // and 2 dominates, and the share only separates categories with equal usage. Example
            // with no other classes, A 2 points and B 1: the picks are A, B, A.
            Dictionary<CategoryType, int> subjectPointMap = new Dictionary<CategoryType, int>();
            Dictionary<CategoryType, float> categoryScores = new Dictionary<CategoryType, float>();
            int sumPoint = courseCategoryPoint.TotalPoint;

            // Only the four category values 0 to 3 are read; categories with no points are left
            // out.
            for (int i = 0; i < 4; i++)
            {
                var categoryType = (CategoryType)i;
                var point = courseCategoryPoint[categoryType];
                if (point > 0)
                {
                    subjectPointMap[categoryType] = point;
                }
            }

            if (subjectPointMap.Count <= 0)
            {
                return;
            }

            Dictionary<CategoryType, float> pointPercentage = new Dictionary<CategoryType, float>();
            foreach (var (categoryType, value) in subjectPointMap)
            {
                float percentage = (float)value / sumPoint;
                pointPercentage[categoryType] = 1f - percentage;
                categoryScores[categoryType] = percentage * 0.5f + 10000;
            }


            float[] floats = new float[4];
            int[] ints = new int[4];
            while (subjectPointMap.Count > 0)
            {
                float maxValue = float.MinValue;
                CategoryType bestCategory = CategoryType.science;
                // The slot that the next pick will occupy, converted from the position in the list
                // of normal slots.
                int index = NormalCategoryIndex2SlotIndex(res.Count);
                Array.Clear(ints, 0, ints.Length);
                foreach (var curClass in checkList)
                {
                    if (!TryGetClassLessonPlanFromClass(curClass, out ClassLessonPlan classLessonPlan))
                    {
                        continue;
                    }

                    // Counts how many other classes use each category on this same slot.
                    var cl = classLessonPlan.LessonSlots[index];
                    if (cl.ActiveLayer.IsCategory)
                    {
                        ints[(int)cl.ActiveLayer.CategoryType]++;
                    }
                }

                for (int categoryIndex = 0; categoryIndex < ints.Length; categoryIndex++)
                {
                    var value = ints[categoryIndex];
                    // A category used by every other class gets factor 1 and an unused one gets 2.
                    // With no other classes all factors are 1.
                    floats[categoryIndex] = checkList.Count > 0 ? 2f - (float)value / checkList.Count : 1f;
                }

                // With a single category left, it is taken directly.
                if (categoryScores.Count == 1)
                {
                    bestCategory = categoryScores.First().Key;
                }
                else
                {
                    foreach (var (categoryType, slotPercentage) in categoryScores)
                    {
                        float profit = floats[(int)categoryType] * slotPercentage;
                        if (profit > maxValue)
                        {
                            maxValue = profit;
                            bestCategory = categoryType;
                        }
                    }
                }


                res.Add(bestCategory);
                // A category whose points run out leaves both maps, so the loop ends after exactly
                // TotalPoint picks.
                if (subjectPointMap.TryGetValue(bestCategory, out int count))
                {
                    count--;
                    if (count <= 0)
                    {
                        subjectPointMap.Remove(bestCategory);
                        categoryScores.Remove(bestCategory);
                    }
                    else
                    {
                        subjectPointMap[bestCategory] = count;
                        categoryScores[bestCategory] -= pointPercentage[bestCategory];
                    }
                }
            }
        }

        /// <summary>
        /// Maps the k-th normal slot to its week slot index, skipping each day's first slot: (k /
        /// N) * L + 1 + k % N. For illustration, with N = 5 normal slots and L = 7 slots per day, k
        /// = 6 gives 7 + 1 + 1 = 9.
        /// </summary>
        public int NormalCategoryIndex2SlotIndex(int categoryIndex)
        {
            return categoryIndex / ClassLessonPlan.NomalLessonSlotCountInOneDay * ClassLessonPlan.LessonSlotCountInOneDay + 1 + categoryIndex % ClassLessonPlan.NomalLessonSlotCountInOneDay;
        }

        /// <summary>
        /// Appends the facilities that can host the course. A facility qualifies when its type is
        /// configured, its organisation is valid, and one config's level and furniture rule is met;
        /// each facility is added once. A finished wonder tied to this course, with a valid
        /// organisation, is appended as well. Courses without facility configs add nothing.
        /// </summary>
        public void FindCourseMapFacilities(Course course, List<MapFacility> mapFacilities)
        {
            if (course?.FacilityConfigs is not {Length: > 0})
            {
                return;
            }

            using var scope = CollectionPool.GetHashSetScope(out HashSet<int> cacheHashSet);
            foreach (var item in course.FacilityConfigs)
            {
                if (item is not null)
                {
                    cacheHashSet.Add(item.FacilityType.FacilityTypeID);
                }
            }

            foreach (var (_, i) in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
            {
                if (i.Facility == null || !cacheHashSet.Contains(i.Facility.facilityType.FacilityTypeID) || !Module<OrganizationModule>.Instance.IsValidOrganization(i.organization))
                {
                    continue;
                }

                foreach (var courseFacilityConfig in course.FacilityConfigs)
                {
                    if (courseFacilityConfig == null)
                        continue;
                    if (i.Owner.StarRank < courseFacilityConfig.FacilityLevel)
                        continue;
                    if (courseFacilityConfig.NeedFurniture && !((!courseFacilityConfig.UseFurnitureId || i.ContainsFurnitureWithId(courseFacilityConfig.FurnitureId)) && i.ContainsFurnitureWithType(courseFacilityConfig.FurnitureType)))
                        continue;
                    mapFacilities.Add(i);
                    break;
                }
            }

            var wonderModule = Module<MapModule>.Instance.wonderSubModule;
            if (wonderModule.courseDict.TryGetValue(course.Id, out WonderConfig wonderConfig))
            {
                if (wonderModule.configDict.TryGetValue(wonderConfig, out var wonderInstance) && wonderInstance.isCompletelyFinished && Module<OrganizationModule>.Instance.IsValidOrganization(wonderInstance.organization))
                {
                    mapFacilities.Add(wonderInstance.organization.MapFacility);
                }
            }
        }

        /// <summary>
        /// meetFacility becomes true when any map facility has a configured type. meetFurniture
        /// becomes true when such a facility also meets a config's level and furniture rule, and
        /// the method returns at that first match. Organisation validity is not checked here.
        /// </summary>
        public void MeetFacilityRequirements(CourseFacilityConfig[] courseFacilityConfigs, out bool meetFacility, out bool meetFurniture)
        {
            meetFacility = false;
            meetFurniture = false;
            if (courseFacilityConfigs == null || courseFacilityConfigs.Length <= 0)
            {
                return;
            }

            using var scope = CollectionPool.GetHashSetScope(out HashSet<int> cacheHashSet);
            foreach (var item in courseFacilityConfigs)
            {
                cacheHashSet.Add(item.FacilityType.FacilityTypeID);
            }

            foreach (var (_, i) in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
            {
                if (!cacheHashSet.Contains(i.Facility.facilityType.FacilityTypeID))
                {
                    continue;
                }

                meetFacility = true;
                foreach (var courseFacilityConfig in courseFacilityConfigs)
                {
                    if (i.Owner.StarRank < courseFacilityConfig.FacilityLevel)
                        continue;
                    if (courseFacilityConfig.NeedFurniture && !((!courseFacilityConfig.UseFurnitureId || i.ContainsFurnitureWithId(courseFacilityConfig.FurnitureId)) && i.ContainsFurnitureWithType(courseFacilityConfig.FurnitureType)))
                        continue;
                    meetFurniture = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Makes the teacher exclusive for this slot number: the teacher is removed from every
        /// layer of the same slot in every other class, then assigned here. Plans are created for
        /// classes that lack one.
        /// </summary>
        public void CleanSetTeacher(LessonSlot.Layer lessonSlotLayer, CharacterEntity teacher)
        {
            var curClass = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            for (int i = 0; i < curClass.Count; i++)
            {
                OrganizationalNs.Class organizationalClass = curClass[i];
                if (organizationalClass == lessonSlotLayer.LessonSlot.CurClass)
                    continue;

                var classLessonPlan = GetClassLessonPlanFromClass(organizationalClass);
                foreach (var l in classLessonPlan.LessonSlots[lessonSlotLayer.LessonSlot.SlotNumber].Layers)
                {
                    if (l.GetTeacher() == teacher)
                    {
                        l.SetTeacher(null, true);
                    }
                }
            }

            lessonSlotLayer.SetTeacher(teacher, true);
        }

        /// <summary>
        /// Same exclusivity rule as CleanSetTeacher, applied to a facility.
        /// </summary>
        public void CleanSetFacility(LessonSlot.Layer lessonSlotLayer, MapFacility setMapFacility)
        {
            var curClass = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            for (int i = 0; i < curClass.Count; i++)
            {
                OrganizationalNs.Class organizationalClass = curClass[i];
                if (organizationalClass == lessonSlotLayer.LessonSlot.CurClass)
                    continue;

                var classLessonPlan = GetClassLessonPlanFromClass(organizationalClass);
                foreach (var l in classLessonPlan.LessonSlots[lessonSlotLayer.LessonSlot.SlotNumber].Layers)
                {
                    if (l.GetFacility() == setMapFacility)
                    {
                        l.SetFacility(null, true);
                    }
                }
            }

            lessonSlotLayer.SetFacility(setMapFacility, true);
        }

        /// <summary>
        /// Collects facilities designated at this slot number by other classes' layers. Facilities
        /// of wonder organisations count as taken only once four layers use them. Example: three
        /// uses leave it free, and the fourth adds it.
        /// </summary>
        public void FindCourseUsedMapFacilities(OrganizationalNs.Class curClass, int slotNumber, ICollection<MapFacility> mapFacilities)
        {
            var mapFacilityMap = new Dictionary<MapFacility, int>();
            foreach (var (classInstance, lessonSlots) in classLessonPlans)
            {
                if (curClass == classInstance)
                {
                    continue;
                }

                foreach (var lessonSlotLayer in lessonSlots.LessonSlots[slotNumber].Layers)
                {
                    var curFacility = lessonSlotLayer.DesignatedFacility;
                    if (curFacility == null || curFacility.organization == null)
                        continue;
                    if (Module<MapModule>.Instance.wonderSubModule.orgDict.ContainsKey(curFacility.organization.Id))
                    {
                        mapFacilityMap.AddValue(curFacility, 1);
                        if (mapFacilityMap[curFacility] < 4)
                            continue;
                    }

                    mapFacilities.Add(curFacility);
                }
            }
        }

        /// <summary>
        /// Candidates for the course. ignoreUsedFacility true returns them all; false removes those
        /// already held by other classes at this slot.
        /// </summary>
        public void FindCanUseFacilityByLessonSlot(LessonSlot.Layer lessonSlotLayer, Course course, ICollection<MapFacility> mapFacilities, bool ignoreUsedFacility = false)
        {
            using var scope = CollectionPool.GetCollectionScope(out List<MapFacility> mapFacilityList);
            FindCourseMapFacilities(course, mapFacilityList);

            if (ignoreUsedFacility)
            {
                foreach (var mapFacility in mapFacilityList)
                {
                    mapFacilities.Add(mapFacility);
                }

                return;
            }

            using var hashSetScope = CollectionPool.GetHashSetScope<MapFacility>(out var courseUsedMapFacility);
            FindCourseUsedMapFacilities(lessonSlotLayer.LessonSlot.CurClass, lessonSlotLayer.LessonSlot.SlotNumber, courseUsedMapFacility);
            foreach (var mapFacility in mapFacilityList)
            {
                if (!courseUsedMapFacility.Contains(mapFacility))
                {
                    mapFacilities.Add(mapFacility);
                }
            }
        }

        /// <summary>
        /// Scores every candidate not held by another class at this slot into the map. The method
        /// returns early when the candidate scope reports no items.
        /// </summary>
        public void FindCanUseFacilityScoreByLessonSlot(OrganizationalNs.Class curClass, Course course, int slotNumber, Dictionary<MapFacility, float> mapFacilitiesScoreMap)
        {
            using var scope = CollectionPool.GetCollectionScope(out List<MapFacility> mapFacilityList);
            FindCourseMapFacilities(course, mapFacilityList);
            if (!scope.HasItem)
            {
                return;
            }

            using var hashSetScope = CollectionPool.GetHashSetScope(out HashSet<MapFacility> courseUsedMapFacility);
            FindCourseUsedMapFacilities(curClass, slotNumber, courseUsedMapFacility);
            foreach (var mapFacility in mapFacilityList)
            {
                if (!courseUsedMapFacility.Contains(mapFacility))
                {
                    var score = CalculateFacilityScore(curClass, mapFacility);
                    mapFacilitiesScoreMap.Add(mapFacility, score);
                }
            }
        }

        public MapFacility? FindBestFacilityByLessonSlot(LessonSlot.Layer lessonSlotLayer, Course course)
        {
            return FindBestFacilityByLessonSlot(lessonSlotLayer.LessonSlot.CurClass, course, lessonSlotLayer.LessonSlot.SlotNumber);
        }

        /// <summary>
        /// Highest score wins, and the first facility enumerated wins a tie. It returns null when
        /// no candidate was scored.
        /// </summary>
        private MapFacility? FindBestFacilityByLessonSlot(OrganizationalNs.Class curClass, Course course, int slotNumber)
        {
            using var scope = CollectionPool.GetCollectionScope(out Dictionary<MapFacility, float> mapFacilitiesScoreMap);
            FindCanUseFacilityScoreByLessonSlot(curClass, course, slotNumber, mapFacilitiesScoreMap);
            if (!scope.HasItem)
            {
                return null;
            }

            MapFacility target = null;
            float maxValue = float.MinValue;
            foreach (var (mapFacility, score) in mapFacilitiesScoreMap)
            {
                if (score > maxValue)
                {
                    target = mapFacility;
                    maxValue = score;
                }
            }

            return target;
        }
        //计算总分
        private float CalculateFacilityScore(OrganizationalNs.Class curClass, MapFacility mapFacility)
        {
            // Wonders start at 99999. The navmesh path length from the class is subtracted, or
            // 9999 when no path is found, and a closed facility loses another 9999. Example: a
            // reachable open wonder 120 away scores 99879, and a reachable closed facility 40 away
            // scores -10039.
            float score = 0f;
            if (mapFacility.Owner != null && mapFacility.Owner.isWonder)
            {
                score = 99999f;
            }
            Vector3 classPos = curClass.MapFacility.GetFacilityWorldPosition();
            Vector3 facilityPos = mapFacility.GetFacilityWorldPosition();
            if (Module<MapModule>.Instance.NavMeshSubModule.CalculatePath(classPos, facilityPos, path, -1))
            {
                score -= Extensions.CalculateLength(path);
            }
            else
            {
                score -= 9999f;
            }

            if (!mapFacility.IsOpen)
            {
                score -= 9999f;
            }

            return score;
        }

        /// <summary>
        /// Courses without a certificate accept anyone. Otherwise the teacher's Job must be a
        /// Teacher, because it is cast directly.
        /// </summary>
        public bool CheckCertificate(Course course, CharacterEntity teacher)
        {
            if (course.Certificate != null)
            {
                return ((Teacher)teacher.Job).HasCertificateFunctions(course.Certificate);
            }

            return true;
        }

        /// <summary>
        /// Adds teachers of the course's category whose teaching ability is at least
        /// minTeacherAbility. Teachers lacking the certificate are kept with score -1, and the
        /// others are scored by GameMathTools.GetTeacherAbility. A null course adds nothing.
        /// </summary>
        private void FindTeachersByCourse(Course course, Dictionary<CharacterEntity, float> teachers, float minTeacherAbility)
        {
            if (course == null)
            {
                return;
            }

            using var scope = ValueModifierPool.Pool.TakeScope();

            foreach (var teacherCharacter in Module<CharacterModule>.Instance.TeacherSubModule.teacherList)
            {
                var teacher = (teacherCharacter.Job as Teacher)!;
                if (teacher.TeachingAbility.Value < minTeacherAbility)
                {
                    continue;
                }

                if (teacher.CategoryType != course.categoryType)
                {
                    continue;
                }

                if (!CheckCertificate(course, teacherCharacter))
                {
                    teachers.Add(teacherCharacter, -1);
                    continue;
                }

                float val = GameMathTools.GetTeacherAbility(teacher, course);

                teachers.Add(teacherCharacter, val);
            }
        }

        /// <summary>
        /// 查找可以使用的教师，缝合函数
        /// </summary>
        /// <param name="lessonSlotLayer"></param>
        /// <param name="course"></param>
        /// <param name="characterEntities"></param>
        /// <param name="ignoreUsedTeacher"></param>
        public void FindCanUsedTeacherByLessonSlot(LessonSlot.Layer lessonSlotLayer, Course course, ICollection<CharacterEntity> characterEntities, bool ignoreUsedTeacher = false)
        {
            // Passes the layer's class and slot number on to the overload below.
            FindCanUsedTeacherByLessonSlot(lessonSlotLayer.LessonSlot.CurClass, course, lessonSlotLayer.LessonSlot.SlotNumber, characterEntities, ignoreUsedTeacher);
        }

        //查找可以使用的教师
        public void FindCanUsedTeacherByLessonSlot(OrganizationalNs.Class curClass, Course course, int slotNumber, ICollection<CharacterEntity> characterEntities, bool ignoreUsedTeacher = false)
        {
            // Teachers of the course's category, without an ability minimum and including those
            // lacking the certificate. Unless ignoreUsedTeacher is set, anyone assigned in any
            // layer of the same slot in another class is excluded.
            using var scope = CollectionPool.GetCollectionScope(out Dictionary<CharacterEntity, float> teachers);
            FindTeachersByCourse(course, teachers, 0);
            if (teachers.Count <= 0)
            {
                return;
            }

            if (ignoreUsedTeacher)
            {
                foreach (var (characterEntity, _) in teachers)
                {
                    characterEntities.Add(characterEntity);
                }

                return;
            }

            var classList = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            for (int i = 0; i < classList.Count; i++)
            {
                OrganizationalNs.Class organizationalClass = classList[i];
                if (organizationalClass == curClass)
                    continue;

                var classLessonPlan = GetClassLessonPlanFromClass(organizationalClass);
                foreach (var lessonSlotLayer in classLessonPlan.LessonSlots[slotNumber].Layers)
                {
                    var teacherCharacter = lessonSlotLayer.GetTeacher();
                    if (teacherCharacter != null)
                    {
                        teachers.Remove(teacherCharacter);
                    }
                }
            }

            foreach (var (characterEntity, _) in teachers)
            {
                characterEntities.Add(characterEntity);
            }
        }

        /// <summary>
        /// Uses the layer's preview course when one is set, otherwise its course.
        /// </summary>
        public CharacterEntity? FindBestTeacherByLessonSlot(LessonSlot.Layer lessonSlotLayer)
        {
            return FindBestTeacherByCourse(lessonSlotLayer.LessonSlot.CurClass, lessonSlotLayer.GetPreviewOrCourse(), lessonSlotLayer.LessonSlot.SlotNumber);
        }

        //找到完美的老师
        private CharacterEntity FindBestTeacherByCourse(OrganizationalNs.Class curClass, Course course, int slotNumber)
        {
            // Highest-scoring teacher not active in the same slot of another class. Only active
            // layers are checked here, unlike FindCanUsedTeacherByLessonSlot. Null is returned
            // only when the best score is -9999 or lower, so a teacher scored -1 for a missing
            // certificate can still be chosen when no one better is available.
            using var scope = CollectionPool.GetCollectionScope(out Dictionary<CharacterEntity, float> teachers);
            var teachersMap = teachers;

            FindTeachersByCourse(course, teachersMap, 0);
            if (teachersMap.Count <= 0)
            {
                return null;
            }

            var classList = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            for (int i = 0; i < classList.Count; i++)
            {
                OrganizationalNs.Class organizationalClass = classList[i];
                if (organizationalClass == curClass)
                    continue;

                var classLessonPlan = GetClassLessonPlanFromClass(organizationalClass);
                var lessonSlotLayer = classLessonPlan.LessonSlots[slotNumber].ActiveLayer;
                var teacherCharacter = lessonSlotLayer.GetTeacher();
                if (teacherCharacter != null)
                {
                    teachersMap.Remove(teacherCharacter);
                }
            }

            float maxValue = float.MinValue;
            CharacterEntity target = null;
            foreach (var (characterEntity, value) in teachersMap)
            {
                if (value <= maxValue)
                    continue;
                maxValue = value;
                target = characterEntity;
            }

            if (maxValue <= -9999f)
            {
                return null;
            }

            return target;
        }

        /// <summary>
        /// Like FindBestTeacherByCourse, but with an ability minimum, and it picks either the
        /// lowest (findMin) or the highest score. Ties go to the first teacher when finding the
        /// minimum and to the last when finding the maximum. Null only when no teacher remains.
        /// </summary>
        private CharacterEntity FindBestTeacherByCourseV2(OrganizationalNs.Class curClass, Course course, int slotNumber, float minTeacherAbility, bool findMin = true)
        {
            using var scope = CollectionPool.GetCollectionScope(out Dictionary<CharacterEntity, float> teachers);
            var teachersMap = teachers;

            FindTeachersByCourse(course, teachersMap, minTeacherAbility);
            if (teachersMap.Count <= 0)
            {
                return null;
            }

            var classList = Module<OrganizationModule>.Instance.ClassSubModule.ClassList;
            for (int i = 0; i < classList.Count; i++)
            {
                OrganizationalNs.Class organizationalClass = classList[i];
                if (organizationalClass == curClass)
                    continue;

                var classLessonPlan = GetClassLessonPlanFromClass(organizationalClass);
                var lessonSlotLayer = classLessonPlan.LessonSlots[slotNumber].ActiveLayer;
                var teacherCharacter = lessonSlotLayer.GetTeacher();
                if (teacherCharacter != null)
                {
                    teachersMap.Remove(teacherCharacter);
                }
            }

            var targetValue = findMin ? float.MaxValue : float.MinValue;
            CharacterEntity target = null;
            foreach (var (characterEntity, abilityValue) in teachersMap)
            {
                if (findMin)
                {
                    if (abilityValue >= targetValue) continue;
                    targetValue = abilityValue;
                }
                else
                {
                    if (abilityValue < targetValue) continue;
                    targetValue = abilityValue;
                }


                target = characterEntity;
            }

            return target;
        }

        public static void CalculateLessonSimulationModifyer(ValueModifier valueModifier, Course course, CharacterEntity teacher, OrganizationalNs.Class curClass)
        {
            // Computes one knowledge gain for this teacher and course into valueModifier, using
            // the property type matched to the course's category.
            GameMathTools.CalculateKnowledgeGain(valueModifier, teacher, course, 1, CharacterNs.Character.Second2BasePropertyType(course.categoryType));
        }

        //check and remove another class teacher
        public void CheckRemoveOtherClassLessonSlotTeacher(LessonSlot.Layer layer)
        {
            // Removes the class dean from the same slot number in every other class's layers.
            // Nothing changes when the dean has no character, and this layer's own teacher is not
            // set here.
            var curClass = layer.LessonSlot.CurClass;
            var slot = layer.LessonSlot.SlotNumber;
            var headmaster = curClass.ClassDean.Character;
            if (headmaster == null)
            {
                return;
            }

            foreach (var (classInstance, lessonPlan) in classLessonPlans)
            {
                if (classInstance == curClass)
                {
                    continue;
                }

                var lessonSlot = lessonPlan.LessonSlots[slot];
                var layers = lessonSlot.Layers;
                for (int i = 0; i < layers.Length; i++)
                {
                    var otherLayer = layers[i];
                    if (otherLayer.DesignatedTeacher == headmaster)
                    {
                        otherLayer.SetTeacher(null, true);
                    }
                }
            }
        }
    }
}
