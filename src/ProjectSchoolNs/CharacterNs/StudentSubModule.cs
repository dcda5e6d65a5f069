/*
 * Keeps the school's student roster and moves students through grades, dropout and graduation. The
 * base-class add and remove hooks keep a full roster, one list per grade (grid1 to grid3) and
 * lists by sex in step with each other. DropOutStudent only queues a student; the next OnUpdate
 * applies penalties and satisfaction changes, sends the student home and shows one shared message
 * box, and the student leaves the roster when the walk home ends. Exam results change satisfaction
 * and grade, and moving past grade 3 graduates the student and stores their appearance for the
 * graduation photo. Every real-time second runs the student schedule, each game day rechecks
 * target majors, and archive hooks save and restore per-student data, with a one-time migration
 * for archives older than version 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.Common;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.GameItemNs;
using static ProjectSchoolNs.LogNs.Log;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class StudentSubModule : CharacterSubModule, IUpdatable, IAttendanceCharacterSubModule, IArchiveableModule
    {
        /// <summary>
        /// Game event that frees the speech module's hold on the BGM state and resumes seasonal
        /// music only if that hold was actually removed. It then asks the student sub-module to
        /// start the graduation mission.
        /// </summary>
        public class CheckGraduatePhoto : GameEvent
        {
            public override void Invoke()
            {
                if (Singleton<BGMManager>.Instance.RemoveStateChangeLocker(Module<ProjectSchoolNs.MiniGameNs.SpeechGameNs.SpeechModule>.Instance))
                {
                    Singleton<BGMManager>.Instance.PlaySeason();
                }

                Module<CharacterModule>.Instance.StudentSubModule.CheckGraduate();
            }
        }
        /// <summary>
        /// Returns the highest grade that has at least one student, checking from 3 down. For
        /// example, if grid3 is empty and grid2 holds 5 students the result is 2. It returns 0 when
        /// all three grade lists are empty.
        /// </summary>
        public int MaxGrade
        {
            get
            {
                if (grid3.Count>0)
                {
                    return 3;
                }
                if (grid2.Count > 0)
                {
                    return 2;
                }
                if (grid1.Count > 0)
                {
                    return 1;
                }
                return 0;
            }
        }
        /// <summary>
        /// Dirty flag set by DropOutStudent and RemoveDropOutStudentViewList. OnUpdate clears it
        /// and raises OnStudentDropoutListChanged once, so several changes in one frame produce a
        /// single notification.
        /// </summary>
        private bool dropOutStudentChanged;
        public event Action<CharacterEntity> OnStudentAdded;
        public event Action OnStudentCountChanged;
        public event Action OnStudentDropout;
        public event Action OnStudentDropoutListChanged;
        public event Action OnStudentGraduate;
        public event Action OnStudentUpgrade;
        public event Action OnGraduationPhoto;
        public event Action OnGraduationPhotoEnd;

        /// <summary>
        /// Only relays the photo start to listeners. No state in this class changes.
        /// </summary>
        public void NotifyGraduationPhoto()
        {
            OnGraduationPhoto?.Invoke();
        }
        public void NotifyGraduationPhotoEnd()
        {
            OnGraduationPhotoEnd?.Invoke();
        }

        /// <summary>
        /// Queue of students waiting for dropout processing, which ProcessDropOutStudent empties.
        /// The two view collections below are a lasting history for the UI and are only trimmed by
        /// RemoveDropOutStudentViewList or cleared on unload.
        /// </summary>
        private List<CharacterEntity> dropOutStudentList = new List<CharacterEntity>();
        public List<CharacterEntity> DropOutStudentViewList = new List<CharacterEntity>();
        /// <summary>
        /// Holds each dropout's class as it was when queued. Later removal strips the student from
        /// the class in OnRemoveStudent, so the class could not be looked up afterwards.
        /// </summary>
        public Dictionary<CharacterEntity, Class> DropOutStudentViewClassDict = new Dictionary<CharacterEntity, Class>();
        
        /// <summary>
        /// Roster of students whose Level is 1 to 3. grid1 to grid3 split it by Level, and BoyList
        /// and GirlList split it by sex. Students with Sex.other appear only in the roster and a
        /// grade list. OnAddStudent and OnRemoveStudent keep all of these in step.
        /// </summary>
        public CharacterGroup studentList = new CharacterGroup();
        public CharacterGroup grid1 = new CharacterGroup();
        public CharacterGroup grid2 = new CharacterGroup();
        public CharacterGroup grid3 = new CharacterGroup();
        public CharacterGroup BoyList = new CharacterGroup();
        public CharacterGroup GirlList = new CharacterGroup();
        public Dictionary<long, HashSet<CharacterEntity>> AmbitionDict = new Dictionary<long, HashSet<CharacterEntity>>();
        /// <summary>
        /// Cleared and refilled from the archive on load and written back on save. The code here
        /// never changes its entries itself.
        /// </summary>
        public readonly Dictionary<int, int> majorCompleteDict = new Dictionary<int, int>();

        /// <summary>
        /// Built from config in OnLoad and evaluated every real-time second by Tick against the
        /// whole roster.
        /// </summary>
        public ScheduleInstance StudentScheduleBase;

        /// <summary>
        /// While this box exists, later dropouts rewrite its text instead of opening new boxes.
        /// namesText holds up to three coloured names, and dropOutCount counts the dropouts shown
        /// in the box.
        /// </summary>
        private CommonMessageBox memberAddTempBox;
        private string namesText;
        private int dropOutCount;

        /// <summary>
        /// The OnGameDayStart subscription made here is removed in OnUnload. Keep the two paired so
        /// the handler neither runs twice nor outlives the module.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            var commonModuleConfig = GetConfig<CommonModuleConfig>();
            StudentScheduleBase = new ScheduleInstance(commonModuleConfig.StudentScheduleBase);
            Module<TimeModule>.Instance.OnGameDayStart += OnGameDayStart;
        }

        /// <summary>
        /// graduateList holds the temporary entities built by GetGraduateList for the photo.
        /// GraduateAppearanceList holds the appearances stored at each graduation and is saved with
        /// the archive.
        /// </summary>
        List<CharacterEntity> graduateList = new List<CharacterEntity>();
        public List<Appearance> GraduateAppearanceList = new List<Appearance>();

        /// <summary>
        /// Opens a graph mission by a fixed id, but only when at least one graduate appearance is
        /// stored.
        /// </summary>
        public void CheckGraduate()
        {
            if (GraduateAppearanceList.Count != 0)
            {
                Module<MissionModule>.Instance.OpenGraphMission(long.Parse("5047798412848549956"));
            }
        }
        

        /// <summary>
        /// Rechecks target majors for the whole roster at the start of every game day.
        /// </summary>
        private void OnGameDayStart(int day)
        {
            CheckMajorChanged();
        }

        /// <summary>
        /// For each student whose source's targetMajor differs from their current TargetMajor, runs
        /// an exam calculation against the source's major. On a pass it keeps the old major in
        /// LastTargetMajor and switches. Students who fail keep their major and are tried again the
        /// next day. A null list means the whole roster. For example, if 3 students differ and 2
        /// pass, the message reports 2, and clicking it opens a panel listing those two.
        /// </summary>
        public void CheckMajorChanged(List<CharacterEntity> list=null)
        {
            var refreshCount=0;
            var tempData = new List<CharacterEntity>();
            if (list == null) list = studentList;
            foreach (var characterEntity in list)
            {
                // Direct cast: every entity in the list must have a Student job, or an
                // InvalidCastException is thrown.
                var student = (Student) characterEntity.Job;
                var source = student.studentSource;
                if (source.targetMajor!=student.TargetMajor)
                {
                    var res = Module<ProjectSchoolNs.ExamNs.ExaminationModule>.Instance.CalculateStudentExamResult(characterEntity,source.targetMajor, true);
                    if (res.IsPass)
                    {
                        student.LastTargetMajor = student.TargetMajor;
                        student.TargetMajor = source.targetMajor;
                        tempData.Add(characterEntity);
                        refreshCount++;
                    }
                }
            }
            if (refreshCount!=0)
            {
                CommonMessageBox.NewSoftMessageBoxV2(
                    Framework.I18nMgr.GetText("志愿发生改变"),
                    Framework.I18nMgr.GetFormartText("学生志愿改变",
                        "由于您对生源点的投资，有{0}名学生改变了志愿", refreshCount),
                    SpriteTable.GetSprite("Message_ExclamationMark"), () =>
                    {
                        OpenMajorChangedDetialPanel(tempData);
                    }, null, 20f);
            }
        }

        /// <summary>
        /// Fills the panel with the students whose major changed and pushes it as a UI state on the
        /// top layer.
        /// </summary>
        private void OpenMajorChangedDetialPanel(List<CharacterEntity> tempData)
        {
            var temp = ObjectTable.GetUIDataInstanceComponment<MajorChangedCharacterListPanel>("", UILayer.TopUI, null);
            temp.SetData(tempData);
            UI_Main.Instance.PushState(temp);
        }

        /// <summary>
        /// Opens the same panel for the whole roster through OpenPanel rather than pushing a UI
        /// state.
        /// </summary>
        private void TestOpenMajorChangedDetialPanel()
        {
            var temp = ObjectTable.GetUIDataInstanceComponment<MajorChangedCharacterListPanel>("", UILayer.TopUI, null);
            temp.SetData(studentList);
            temp.OpenPanel();
        }

        /// <summary>
        /// Empties the dropout queue, the view history and every roster list, then detaches the
        /// day-start handler. The graduate lists and majorCompleteDict are not cleared here; the
        /// archive load resets them.
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();
            dropOutStudentList.Clear();
            DropOutStudentViewList.Clear();
            DropOutStudentViewClassDict.Clear();
            studentList.Clear();
            grid1.Clear();
            grid2.Clear();
            grid3.Clear();
            BoyList.Clear();
            GirlList.Clear();
            Module<TimeModule>.Instance.OnGameDayStart -= OnGameDayStart;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Each real-time second drives Tick. OnStop removes this listener.
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.AddListener(OnRealTimeSecondChanged);
        }

        private void OnRealTimeSecondChanged(int pre, int cur)
        {
            Tick(cur);
        }

        protected override void OnStop()
        {
            Module<TimeModule>.Instance.OnRealTimeSecondChanged.RemoveListener(OnRealTimeSecondChanged);
            base.OnStop();
        }

        /// <summary>
        /// Raises the list-changed event before processing the queue. Queued dropouts are therefore
        /// handled on the update after DropOutStudent was called, never inside that call.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (dropOutStudentChanged)
            {
                dropOutStudentChanged = false;
                OnStudentDropoutListChanged?.Invoke();
            }
            if (dropOutStudentList.Count > 0)
            {
                ProcessDropOutStudent();
            }
        }
        
        /// <summary>
        /// Grades 1 to 3 return the matching grade list, and any other value returns the whole
        /// roster. Compare GetGridList, which returns null for other values.
        /// </summary>
        public List<CharacterEntity> GetStudentList( int grid)
        {
            switch (grid)
            {
                case 1:
                    return grid1;
                case 2:
                    return grid2;
                case 3:
                    return grid3;
                default:
                    return studentList;
            }
        }

        /// <summary>
        /// Returns null for any grade outside 1 to 3, so callers can use ?. to skip grades that
        /// have no list.
        /// </summary>
        public List<CharacterEntity> GetGridList( int grid)
        {
            switch (grid)
            {
                case 1:
                    return grid1;
                case 2:
                    return grid2;
                case 3:
                    return grid3;
                default:
                    return null;
            }
        }
        /// <summary>
        /// -1 and any unlisted value, such as 5, return the roster count. 0 explicitly returns 0.
        /// </summary>
        public int GetStudentCount(int grid=-1)
        {
            switch (grid)
            {
                case -1:
                    return studentList.Count;
                case 0:
                    return 0;
                case 1:
                    return grid1.Count;
                case 2:
                    return grid2.Count;
                case 3:
                    return grid3.Count;
                default:
                    return studentList.Count;

            }
        }

        /// <summary>
        /// Rebuilds the grade lists from the roster by replacing the group objects. References
        /// handed out earlier by GetStudentList or GetGridList keep pointing at the old groups.
        /// </summary>
        private void RefreshGridList()
        {
            grid1 = new CharacterGroup();
            grid2 = new CharacterGroup();
            grid3 = new CharacterGroup();
            foreach (var character in studentList)
            {
                PutInGridList(character);
            }
        }
        /// <summary>
        /// A Level outside 1 to 3 puts the character in no grade list. The job must be a Student,
        /// or the dereference throws.
        /// </summary>
        private void PutInGridList(CharacterEntity character)
        {
            switch ((character.CharacterInfo.Job as Student).Level)
            {
                case 1:
                    grid1.Add(character);
                    break;
                case 2:
                    grid2.Add(character);
                    break;
                case 3:
                    grid3.Add(character);
                    break;
            }
        }
        /// <summary>
        /// Looks up the list by the current Level, so it must run before Level changes. Otherwise
        /// the entity stays in its old list.
        /// </summary>
        private void RemoveInGridList(CharacterEntity character)
        {
            var student = character.CharacterInfo.Job as Student;
            if (student==null)
            {
                return;
            }
            switch (student.Level)
            {
                case 1:
                    grid1.Remove(character);
                    break;
                case 2:
                    grid2.Remove(character);
                    break;
                case 3:
                    grid3.Remove(character);
                    break;
            }
        }
        /// <summary>
        /// Does nothing while the organization module has a schedule overrider. Otherwise it
        /// evaluates schedule events for this tick and then applies the organization schedule to
        /// the roster.
        /// </summary>
        private void Tick(int tick)
        {
            if (Module<ProjectSchoolNs.OrganizationalNs.OrganizationModule>.Instance.ScheduleOverWrider != null)
            {
                return;
            }
            StudentScheduleBase.EvaluateEvent(tick, null, null, true);
            StudentScheduleBase.EvaluateScheduleFromOrganization(tick, studentList, null, true);
        }

        /// <summary>
        /// Only queues the student and records their class for the dropout view. The actual
        /// departure happens in ProcessDropOutStudent on the next OnUpdate. The student is also
        /// deselected on the map.
        /// </summary>
        public void DropOutStudent(CharacterEntity characterEntity)
        {
            dropOutStudentChanged = true;
            dropOutStudentList.Add(characterEntity);
            DropOutStudentViewList.Add(characterEntity);
            DropOutStudentViewClassDict[characterEntity] = (characterEntity.Job as Student).OwnerClass;
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect(characterEntity);
        }

        /// <summary>
        /// Queues every student. Looping over studentList here is fine because DropOutStudent does
        /// not change the roster; removal happens later.
        /// </summary>
        public void DropAll()
        {
            foreach (var character in studentList)
            {
                DropOutStudent(character);
            }
        }

        

        /// <summary>
        /// Handles every queued student in one pass: stake penalty, friends' satisfaction, leave
        /// reason, logout, walk home and the shared message box. It then empties the queue and
        /// raises OnStudentDropout once for the whole batch.
        /// </summary>
        private void ProcessDropOutStudent()
        {
            // Config key for the satisfaction change applied to friends and cronies of the leaving
            // student. Its second argument is 0 for a friend and 1 for a crony.
            var friendDropReVal = Framework.ConfigMgr.GetConfig<CommonModuleConfig>().addWhenFriendDrop;
            foreach (var characterEntity in dropOutStudentList)
            {
                var studentJob = characterEntity.CharacterInfo.Job as Student;
                var source = studentJob.studentSource;
                // A student with no source, or a source where the player holds no stake, causes no
                // stake loss.
                if (source?.playerHasStake ?? false)
                {
                    source.PlayerLoseStake(source.config.quitSchoolStakePunishment);
                }
                // 对学生关系相关子模块里学生基本信息修改
                foreach (var relationship in characterEntity.CharacterInfo.RelationshipLink)
                {
                    CharacterEntity target;
                    // Relationship targets that no longer exist as entities are skipped.
                    if (Module<CharacterModule>.Instance.TryGetCharacterEntity(relationship.target, out target))
                    {
                        if (relationship.GetRank() == RelationRank.friend)
                        {
                            target.SetSatisfactionMdify(friendDropReVal, 0);
                        }

                        else if (relationship.GetRank() == RelationRank.crony)
                        {
                            target.SetSatisfactionMdify(friendDropReVal, 1);
                        }
                    }
                }
                // 更改学生离开类型
                Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterLeave(characterEntity, StarCharacterSubModule.LeaveReason.resign);
                
                // He signs out (so he is not dropped again on the way) and walks home through the gate; he leaves the
                // roster once his way home ends.
                Owner.AttendanceLogout(characterEntity);
                // In C# each foreach pass has its own loop variable, so each callback removes its
                // own student. Removal runs OnRemoveStudent through the base remove hook.
                characterEntity.AddBehaviourGroupByName("回家").OnBehaviourFinish += () => Owner.RemoveCharacterInstance(characterEntity);

                // The first dropout opens the box with one name and sets the count to 1. The
                // second and third append their names. From the fourth on, the three stored names
                // stay and a suffix shows the total. For example, dropouts A, B, C, D show A, B
                // and C plus a count of 4.
                if (memberAddTempBox ==null)
                {
                    namesText = "<color=#3278A0>" + characterEntity.Name + "</color>";
                    var content = Framework.I18nMgr.GetFormartText("某某退学了","{0}退学了", namesText+" ");
                    memberAddTempBox =CommonMessageBox.NewSoftMessageBoxV2(
                    Framework.I18nMgr.GetText("学生退学"),content,  SpriteTable.GetSprite("I_icon_reminderDropout_00"), () =>
                    {
                        UIPanelBase temp = ObjectTable.GetUIDataInstance("DropOutPanel", UILayer.TopUI).GetComponent<UIPanelBase>();
                        UI_Main.Instance.PushState(temp);
                    },null, 5f);
                    dropOutCount = 1;
                }
                else
                {
                    dropOutCount++;
                    var names = namesText;
                    // The suffix is built on a local copy, so namesText never grows past three
                    // names.
                    if (dropOutCount > 3)
                    {
                        names += Framework.I18nMgr.GetFormartText("key等x个人", "等{0}人", $"<color=#CD1616>{dropOutCount}</color>");
                    }
                    else
                    {
                        namesText += "，<color=#3278A0>" + characterEntity.Name + "</color>";
                        names = namesText;
                    }
                    var content = Framework.I18nMgr.GetFormartText("某某退学了", "{0}退学了",names);
                    // Rewrites the open box's text directly with a coloured title prefix followed
                    // by the updated content.
                    memberAddTempBox.InfoMessage.text = "<color=#148278>"+Framework.I18nMgr.GetText("学生退学") +"：</color>" + content;
                }
            }
            // The queue is emptied only after the loop, so each queued student is processed
            // exactly once per pass.
            dropOutStudentList.Clear();
            OnStudentDropout?.Invoke();
        }

        /// <summary>
        /// Only changes satisfaction for pass or fail and never changes grade. A null or empty list
        /// does nothing.
        /// </summary>
        public void HandleStudentExamResult(List<StudentExamResult> studentExamResults)
        {
            if (studentExamResults == null||studentExamResults.Count<=0)
            {
                return;
            }
            foreach (var studentExamResult in studentExamResults)
            {
                if (studentExamResult.IsPass)
                {
                    StudentExamPassed(studentExamResult);
                }
                else
                {
                    StudentExamFailed(studentExamResult);
                }
            }
        }
        private void StudentExamFailed(StudentExamResult studentExamResult)
        {
            studentExamResult.character.SetSatisfactionMdify("考试不及格", 0);
        }
        /// <summary>
        /// Results whose character no longer has a Student job are ignored. The fail path has no
        /// such check.
        /// </summary>
        private void StudentExamPassed(StudentExamResult studentExamResult)
        {
            if ((studentExamResult.character.Job as Student)==null)
            {
                return;
            }
            studentExamResult.character.SetSatisfactionMdify("考试及格", 0);
        }
        /// <summary>
        /// Upgrades each result without per-student events, then raises OnStudentUpgrade once if
        /// notifyChanged is set. Graduations inside the batch never raise OnStudentGraduate,
        /// because false is passed down.
        /// </summary>
        public void StudentUpgrade(List<ProjectSchoolNs.ExamNs.StudentExamResult> studentExamResults, bool notifyChanged = true)
        {
            if (studentExamResults == null||studentExamResults.Count<=0)
            {
                return;
            }

           var check = false;
            foreach (var studentExamResult in studentExamResults)
            {
                StudentUpgrade(studentExamResult, false);
                check = true;
            }

            if (!check)
            {
                return;
            }
            if (notifyChanged)
            {
                OnStudentUpgrade?.Invoke();
            }
        }
        /// <summary>
        /// On entry Level must be 1 to 3; otherwise GetGridList returns null and Remove throws. The
        /// student leaves the current grade list and Level goes up by one. At 2 or 3, management
        /// difficulty is reset for the new grade and the student joins that list. At 4 (for
        /// example, 3 to 4) the student graduates: the statistics count, the pipeline count and
        /// class removal happen first, then StudentGraduate.
        /// </summary>
        private void StudentUpgrade(ProjectSchoolNs.ExamNs.StudentExamResult studentExamResult, bool notifyChanged = true)
        {
            var characterEntity = studentExamResult.character;
            var student = characterEntity.Job as Student;
            if (student == null)
            {
                return;
            }
            characterEntity.SetSatisfactionMdify("年级提升", 0);
            var classNeedRemoved = GetGridList(student.Level);
            classNeedRemoved.Remove(characterEntity);
            student.Level += 1;
            if (student.Level <= 3)
            {
                characterEntity.CharacterInfo.ManagementDifficulty.RawValue =
                    Owner.CharacterGeneratorConfig.GetGradeManagementDifficulty(student.Level);
                var classToAdd = GetGridList(student.Level);
                classToAdd.Add(characterEntity);
                if (notifyChanged)
                {
                    OnStudentUpgrade?.Invoke();
                }
                return;
            }
            Module<StatisticsModule>.Instance.graduatesCount++;
            // The graduate count is added only if this student's source has an entry in the
            // teaching pipeline.
            if (Module<TeachingPipelineModule>.Instance.pipelineDict.TryGetValue(student.studentSource, out var v))
            {
                v.graduateCount++;
            }
            // Uses the class type's bool conversion rather than a null comparison.
            if (student.OwnerClass)
            {
                student.OwnerClass.RemoveStudent(characterEntity);
            }
            StudentGraduate(characterEntity, notifyChanged);
        }
        /// <summary>
        /// Records the leave as a graduation and removes the entity, which runs OnRemoveStudent.
        /// Since Level is already 4, RemoveInGridList matches no grade, but the student was already
        /// taken out of it. The appearance is kept for the photo.
        /// </summary>
        public void StudentGraduate(CharacterEntity characterEntity, bool notifyChanged = true)
        {
            Owner.StarCharacterSubModule.OnCharacterLeave(characterEntity, StarCharacterSubModule.LeaveReason.Graduate);
            Owner.RemoveCharacterInstance(characterEntity);
            GraduateAppearanceList.Add(characterEntity.CharacterInfo.Appearance);
            if (notifyChanged)
            {
                OnStudentGraduate?.Invoke();
            }
        }
        /// <summary>
        /// Disposes of any temporary entities from an earlier call, logging each failure so one
        /// error does not stop the rest. It then builds one fresh entity per stored appearance,
        /// with a Student job at Level 4, which is outside the 1 to 3 range that OnAddStudent puts
        /// on the roster. Each call replaces the previous list.
        /// </summary>
        public List<CharacterEntity> GetGraduateList()
        {
            foreach (var entity in graduateList)
            {
                try
                {
                    Owner.RemoveCharacterInstance(entity);
                }
                catch (Exception e)
                {
                    CLogger.LogException(e);
                }
            }
            graduateList.Clear();
            foreach (var appearance in GraduateAppearanceList)
            {
                var characterInfo = new Character(Utilities.NewUniqueLongId());
                characterInfo.SetJob(new Student(){Level = 4});
                var characterEntity = Owner.AddCharacterInstance(characterInfo);
                graduateList.Add(characterEntity);
                // The stored appearance is set after the entity is created, and the icon is
                // generated from it afterwards.
                characterInfo.Appearance = appearance;
                characterInfo.GenerateIcon();
            }
            return graduateList;
        }
        /// <summary>
        /// Clears both the stored appearances and the temporary entities, so CheckGraduate no
        /// longer opens the mission.
        /// </summary>
        public void CleanGraduate()
        {
            GraduateAppearanceList.Clear();
            foreach (var entity in graduateList)
            {
                try
                {
                    Owner.RemoveCharacterInstance(entity);
                }
                catch (Exception e)
                {
                    CLogger.LogException(e);
                }
            }
            graduateList.Clear();
        }
        /// <summary>
        /// Moves the student between grade lists and removes them from their class. The ?. calls
        /// skip levels outside 1 to 3. For example, moving to 4 removes the student from every
        /// grade list without adding them anywhere, while they stay on the roster.
        /// </summary>
        public void ChangeGradeLevel(Student student, int gridLevel)
        {
            GetGridList(student.Level)?.Remove(student.CharacterEntity);
            student.Level = gridLevel;
            var originClass = student.OwnerClass;
            if (originClass != null)
            {
                originClass.RemoveStudent(student.CharacterEntity);
            }
            GetGridList(gridLevel)?.Add(student.CharacterEntity);
        }

        /// <summary>
        /// Only entities with a Student job are handled. They are treated as new students, so they
        /// get the uniform and raise the events.
        /// </summary>
        protected override void OnAddCharacterEntity(CharacterEntity entity)
        {
            base.OnAddCharacterEntity(entity);
            var student = entity.CharacterInfo.Job as Student;
            if (student == null)
            {
                return;
            }

            OnAddStudent(entity, student, true);
        }

        /// <summary>
        /// New students who can change clothes get the school suit: male gets the male suit, and
        /// female and other get the female suit. Levels outside 1 to 3 stop before the roster. Only
        /// new students raise events. The count notification passes the previous count as count -
        /// 1. Loading passes false, and OnLoadCharacterEntities raises OnStudentCountChanged once
        /// itself.
        /// </summary>
        private void OnAddStudent(CharacterEntity characterEntity, Student student, bool isNewStudent)
        {
            if (isNewStudent && characterEntity.CharacterInfo.CanChangeClothes())
            {
                var appearance = characterEntity.CharacterInfo.Appearance;
                switch (characterEntity.CharacterInfo.Sex)
                {
                    case Sex.male:
                        appearance.Suit = Module<SchoolModule>.Instance.maleSuitID;
                        break;
                    case Sex.female:
                        appearance.Suit = Module<SchoolModule>.Instance.femaleSuitID;
                        break;
                    case Sex.other:
                        appearance.Suit = Module<SchoolModule>.Instance.femaleSuitID;
                        break;
                }

                characterEntity.CharacterInfo.Appearance = appearance;
            }

            if (student.Level < 1 || student.Level > 3)
            {
                return;
            }
            studentList.Add(characterEntity);
            PutInGridList(characterEntity);
            switch (characterEntity.CharacterInfo.Sex)
            {
                case Sex.male:
                    BoyList.Add(characterEntity);
                    break;
                case Sex.female:
                    GirlList.Add(characterEntity);
                    break;
            }
            if (isNewStudent)
            {
                OnStudentAdded?.Invoke(characterEntity);
                OnStudentCountChanged?.Invoke();
                Owner.NotifyCharacterCountChanged(CharacterJobType.student, studentList.Count - 1, studentList.Count);
            }
        }

        protected override void OnRemoveCharacterEntity(CharacterEntity entity)
        {
            base.OnRemoveCharacterEntity(entity);
            var student = entity.Job as Student;
            if (student == null)
            {
                return;
            }
            OnRemoveStudent(entity, student);
        }
        
        /// <summary>
        /// Item cleanup runs for any student. Roster cleanup runs only if the entity was actually
        /// on studentList; otherwise the method stops before touching the lists or the events.
        /// </summary>
        private void OnRemoveStudent(CharacterEntity characterEntity, Student student)
        {
            //对背包中的物品进行销毁
            if (characterEntity.BagItem != null)
            {
                // Iterates from the end so the index stays valid if removing an item also shrinks
                // the list.
                for (var i = characterEntity.BagItem.Count - 1; i >= 0; i--)
                {
                    var gameItem = characterEntity.BagItem[i];
                    if (gameItem != null)
                    {
                        Module<GameItemModule>.Instance.RemoveGameItem(gameItem);
                    }
                }
            }
            //对所属物品里的物品进行销毁
            if (characterEntity.OwnerItem != null)
            {
                for (var i = characterEntity.OwnerItem.Count - 1; i >= 0; i--)
                {
                    var gameItem = characterEntity.OwnerItem[i];
                    if (gameItem != null)
                    {
                        Module<GameItemModule>.Instance.RemoveGameItem(gameItem);
                    }
                }
            }
            if (!studentList.Remove(characterEntity))
            {
                return;
            }
            RemoveInGridList(characterEntity);
            switch (characterEntity.CharacterInfo.Sex)
            {
                case Sex.male:
                    BoyList.Remove(characterEntity);
                    break;
                case Sex.female:
                    GirlList.Remove(characterEntity);
                    break;
            }
            if (student.OwnerClass != null)
            {
                student.OwnerClass.RemoveStudent(characterEntity);
            }
            student.ClubOrganization?.RelieveCharacter(characterEntity);
            student.SubOrganization?.RelieveCharacter(characterEntity);
            OnStudentCountChanged?.Invoke();
            // The previous count is reported as count + 1, since the student has just been
            // removed.
            Owner.NotifyCharacterCountChanged(CharacterJobType.student, studentList.Count + 1, studentList.Count);
        }

        /// <summary>
        /// On arrival, the school's tuition is passed to EffectMoney as a Tuition use tied to the
        /// student's source. The student's custom properties are then generated.
        /// </summary>
        void IAttendanceCharacterSubModule.OnAttendanceLogin(CharacterEntity characterEntity)
        {
            var studentJob = characterEntity.Job as Student;
            if (studentJob == null)
            {
                return;
            }
            characterEntity.EffectMoney(Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.GetTuitionFee(studentJob), MoneyUseType.Tuition, studentJob.studentSource);
            CharacterGeneratorConfig.GenStudentCustomProperty(characterEntity);
        }

        void IAttendanceCharacterSubModule.OnAttendanceLogout(CharacterEntity characterEntity)
        {
        }

        /// <summary>
        /// Nothing happens for a new archive or one with no saved students. Each saved item is
        /// matched to an already loaded entity by UniqueId, or by an id derived from its Guid when
        /// UniqueId is 0. Unmatched items are skipped. The existing Student job is reused, or a new
        /// one is made, and then filled from the save. Students are added with isNewStudent false,
        /// so no uniform is applied and no per-student events fire.
        /// </summary>
        protected override void OnLoadCharacterEntities(ArchiveContext archiveContext,
            IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnLoadCharacterEntities(archiveContext, characterEntities);
            if (archiveContext.IsNewArchive)
            {
                return;
            }
            var archiveData = archiveContext.GetData<StudentSubModuleArchiveData>();
            if (archiveData.Student == null||archiveData.Student.StudentItems.Count<=0)
            {
                return;
            }
            
            foreach (var professionItemPo in archiveData.Student.StudentItems)
            {
                var characterItemId = professionItemPo.UniqueId;
                if (characterItemId == 0 && !professionItemPo.Id.IsEmpty)
                {
                    characterItemId = professionItemPo.Id.ToGuid().ConvertGuid2Int64();
                }
                if (!characterEntities.TryGetValue(characterItemId, out var characterEntity))
                {
                    continue;
                }
                if (!(characterEntity.Job is Student student))
                {
                    student = new Student();
                }
                characterEntity.SetJob(null);
                ReadJob(student, professionItemPo);
                characterEntity.SetJob(student);
                OnAddStudent(characterEntity, student, false);
            }

            // The migration runs on the next frame under a global timer. For archives older than
            // version 1, each of four base properties is shifted by the midpoint of (source race
            // range minus actual race range). For example, a centre of (10,20) and an actual range
            // of (4,10) gives a difference of (6,10), so the property gains 8.
            Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
            {
               
                if (archiveData.Version < 1uL)
                {

                    foreach (var characterEntity in studentList)
                    {

                        var studentJob = (Student)characterEntity.Job;
                        var raceBonus = 0f;
                        var actualBonus = 0f;
                        var actualRace = studentJob.Race;
                        var raceCenter = studentJob.studentSource.race;
                        var memoryBonus = raceCenter.MemoryAbilityRange - actualRace.MemoryAbilityRange;
                        characterEntity.CharacterInfo.ModifyBaseProperty((memoryBonus.x + memoryBonus.y) / 2, BasePropertyType.Memory, ref raceBonus, ref actualBonus);
                        var perceptivityBonus = raceCenter.PerceptivityAbilityRange - actualRace.PerceptivityAbilityRange;
                        characterEntity.CharacterInfo.ModifyBaseProperty((perceptivityBonus.x + perceptivityBonus.y) / 2, BasePropertyType.Perceptivity, ref raceBonus, ref actualBonus);
                        var intelligenceBonus = raceCenter.IntelligenceAbilityRange - actualRace.IntelligenceAbilityRange;
                        characterEntity.CharacterInfo.ModifyBaseProperty((intelligenceBonus.x + intelligenceBonus.y) / 2, BasePropertyType.Intelligence, ref raceBonus, ref actualBonus);
                        var corporeityBonus = raceCenter.CorporeityAbilityRange - actualRace.CorporeityAbilityRange;
                        characterEntity.CharacterInfo.ModifyBaseProperty((corporeityBonus.x + corporeityBonus.y) / 2, BasePropertyType.Corporeity, ref raceBonus, ref actualBonus);
                        foreach (var knowledgePair in studentJob.Knowledge)
                        {
                            // Rescales knowledge to the new capacity. For example, a value of 30
                            // with an old capacity of 60 and a new one of 100 becomes 50, so 20 is
                            // added.
                            var increase = knowledgePair.Value.KnowledgeValue / knowledgePair.Value.Course.OldKnowledgeCapacity * knowledgePair.Value.Course.KnowledgeCapacity - knowledgePair.Value.KnowledgeValue;
                            knowledgePair.Value.AddKnowledgeValue(increase);
                        }
                        studentJob.SyncSecondProperty(true);
                    }
                    // Marks the data as migrated so this block runs only once. Saving also always
                    // writes version 1.
                    archiveData.Version = 1uL;
                }
            }, TimerScope.Global);
            OnStudentCountChanged?.Invoke();
        }
        
        protected override void OnSaveCharacterEntities(ArchiveContext archiveContext, IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            base.OnSaveCharacterEntities(archiveContext, characterEntities);
            var archiveData = archiveContext.GetData<StudentSubModuleArchiveData>();
            archiveData.Student = CreateStudentPO(characterEntities);
        }
        /// <summary>
        /// Writes one item for every entity whose job is a Student, whatever its Level. That
        /// includes any temporary Level-4 graduate entities that exist at save time.
        /// </summary>
        private Student_PO CreateStudentPO(IReadOnlyDictionary<long, CharacterEntity> characterEntities)
        {
            var po = new Student_PO();
            foreach (var (_, entity) in characterEntities)
            {
                var rsStudent = entity.CharacterInfo.Job as Student;
                if (rsStudent == null)
                {
                    continue;
                }
                var item = new StudentItem_PO();
                WriteJob(item, entity, rsStudent);
                po.StudentItems.Add(item);
            }

            return po;
        }

        /// <summary>
        /// Writes the common profession fields first, then grade, race, a snapshot array of club
        /// data, praise and punish counts, and knowledge.
        /// </summary>
        private static void WriteJob(StudentItem_PO studentItemPO, CharacterEntity entity, Student student)
        {
            ProfessionItemEx.WriteJob(studentItemPO, entity, student);
            studentItemPO.Grade = student.Level;
            studentItemPO.race = new StudentRace_PO(student);
            studentItemPO.clubData = student.clubDataDict.Values.ToArray();
            studentItemPO.praiseCount = student.praiseCount;
            studentItemPO.punishCount = student.punishCount;
            WriteKnowledgePO(studentItemPO, student);
        }
        /// <summary>
        /// Mirrors WriteJob. Club data is upgraded before it is stored by club id, and praise and
        /// punish counts are replayed with the flag set to true. race must not be null.
        /// </summary>
        private static void ReadJob(Student student, StudentItem_PO studentItem)
        {
            ProfessionItemEx.ReadJob(studentItem, student);
            student.Level = studentItem.Grade;
            studentItem.race.Load(student);
            if (studentItem.clubData != null)
            {
                foreach (var clubData in studentItem.clubData)
                {
                    clubData.ability.UpgradeData();
                    student.clubDataDict[clubData.clubID] = clubData;
                }
            }
            student.Praise(studentItem.praiseCount, true);
            student.Punish(studentItem.punishCount, true);
            ReadKnowledgePO(studentItem, student);
        }
        
        /// <summary>
        /// The array is sized to the knowledge count. An entry with a null course is saved with
        /// CourseId 0.
        /// </summary>
        private static void WriteKnowledgePO(StudentItem_PO studentItemPO, Student student)
        {
            studentItemPO.Knowledges = new Knowledge_PO[student.Knowledge.Count];
            
            var index = 0;
            foreach (var (_, subjectProgress) in student.Knowledge)
            {
                var po = new Knowledge_PO
                {
                    CourseId = subjectProgress.Course == null ? 0 : subjectProgress.Course.Id,
                    KnowledgeValue = subjectProgress.KnowledgeValue
                };
                studentItemPO.Knowledges[index] = po;
                index++;
            }
        }
        
        /// <summary>
        /// Replaces all knowledge. Entries with CourseId &lt;= 0 or KnowledgeValue &lt;= 0 are
        /// dropped, so null-course and zero-value entries do not come back. The derived properties
        /// are synced afterwards.
        /// </summary>
        private static void ReadKnowledgePO(StudentItem_PO studentItemPO, Student student)
        {
            student.Knowledge.Clear();
            for (var i = 0; i < studentItemPO.Knowledges.Length; i++)
            {
                var po = studentItemPO.Knowledges[i];
                if (po.CourseId <= 0 || po.KnowledgeValue <= 0)
                {
                    continue;
                }
                var course = Module<LessonModule>.Instance.GetCourse(po.CourseId);
                student.Knowledge[course.Id] = new SubjectProgress(course, po.KnowledgeValue);
            }
            student.SyncSecondProperty(true);
        }

        /// <summary>
        /// Resets the graduate appearances and major counts before reading. A new archive therefore
        /// starts with both empty.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            GraduateAppearanceList.Clear();
            majorCompleteDict.Clear();
            if (archiveContext.IsNewArchive)
            {
                return;
            }
            var archiveData = archiveContext.GetData<StudentSubModuleArchiveData>();
            GraduateAppearanceList.Clear();
            if (archiveData.GraduateAppearanceList.IsNotNullOrEmpty())
            {
                GraduateAppearanceList.AddRange(archiveData.GraduateAppearanceList);
            }
            
            // The major-completion counts are stored as an array of (major, count) pairs, which this
            // converts back into a dictionary.
            majorCompleteDict.FromSerializable(archiveData.majorCompleteData);
        }

        /// <summary>
        /// Always stamps version 1, so the load-time migration never runs again for this save. The
        /// appearance list is copied so later changes do not alter the saved data.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var archiveData = archiveContext.GetData<StudentSubModuleArchiveData>();
            archiveData.Version = 1uL;
            archiveData.GraduateAppearanceList = new List<Appearance>(GraduateAppearanceList);
            
            archiveData.majorCompleteData = majorCompleteDict.ToSerializable();
        }

        /// <summary>
        /// Removes the given students from the dropout history and its class map, and sets the
        /// dirty flag so the next OnUpdate raises OnStudentDropoutListChanged.
        /// </summary>
        public void RemoveDropOutStudentViewList(List<CharacterEntity> characterEntities )
        {
            foreach (var characterEntity in characterEntities)
            {
                DropOutStudentViewList.Remove(characterEntity);
                DropOutStudentViewClassDict.Remove(characterEntity);
            }
            dropOutStudentChanged = true;
        }
    }
}
