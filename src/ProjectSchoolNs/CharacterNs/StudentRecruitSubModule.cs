/*
 * Keeps the list of student applicants waiting to be admitted, and turns an applicant into a live
 * character when they are recruited. Generators and game events add applicants through
 * AddStudentCharacter, which sorts the list, updates one shared notification box and marks a red
 * point. RecruitStudent then moves an applicant into the character module, applies reputation,
 * entry fee and starting-line talents, and raises recruit events. List changes only set a flag,
 * and the update loop turns that flag into a single OnStudentListChanged call. The other classes
 * in the file are game events and assets that feed this module or the staff recruit modules.
 */
#nullable enable
using FrameworkNs;
using static FrameworkNs.Framework;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using Newtonsoft.Json.Linq;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.GenerateNs;
using static ProjectSchoolNs.LogNs.Log;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.CharacterNs
{
    [FrameworkNs.Before(typeof(StudentSubModule))]
    public class StudentRecruitSubModule : CharacterSubModule, FrameworkNs.IUpdatable
    {


        public List<RecruitableCharacter> RecruitableStudentList = new List<RecruitableCharacter>();
        /// <summary>
        /// Race configs keyed by id, filled in OnLoad; when two configs share an id, the first one
        /// stays and the later one is only logged.
        /// </summary>
        public readonly Dictionary<long, StudentRaceConfig> studentRaceDict = new Dictionary<long, StudentRaceConfig>();
        public readonly Dictionary<Tag, FakeRandomRecord> fakeTags = new Dictionary<Tag, FakeRandomRecord>();
        public int maxDifficulty = 1;
        /// <summary>
        /// Ids of elite students that have already been generated, checked together with the live
        /// character table by CanRecruitEliteStudent.
        /// </summary>
        public readonly HashSet<long> generatedEliteStudents = new HashSet<long>();
        /// <summary>
        /// Searched by AddSpecialStudent when it matches a code typed by the player.
        /// </summary>
        public readonly List<CharacterConfig> eliteStudentConfigs = new List<CharacterConfig>();
        public long disabledTag;
        public long forceAddTag;
        public Action? onCloseStartRecruitPanel;
        /// <summary>
        /// Set by any change to the applicant list and cleared in OnUpdate, so several changes in
        /// one frame raise OnStudentListChanged only once.
        /// </summary>
        private bool onStudentListChangedTag;

        public event Action? OnStudentListChanged;
        public event Action<Student>? onRecruitStudent;
        public event Action<IReadOnlyList<CharacterEntity>>? OnRecruitStudents;

        private StudentRecruitModuleConfig config;
        /// <summary>
        /// Counts the applications reported in the current notification box; it restarts at 1
        /// whenever a new box has to be created.
        /// </summary>
        private int totalCount;
        /// <summary>
        /// The notification box that is currently shown, reused while it is still alive so that
        /// several new applicants update one message instead of opening several boxes.
        /// </summary>
        private CommonMessageBox StudenttempBox;

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<StudentRecruitModuleConfig>();
            foreach (var studentRaceConfig in config.StudentRaceConfigs)
            {
                if (!studentRaceDict.TryAdd(studentRaceConfig.id, studentRaceConfig))
                {
                    Debug.LogError($"scource race id 重复：{studentRaceConfig.id} {studentRaceConfig.name}",
                        studentRaceConfig);
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // On each month change, every pending applicant is dropped and their red points are
            // cleared; listeners are told at once rather than through the update flag.
            Module<TimeModule>.Instance.OnMonthChanged.AddListener((t1, t2) =>
            {
                foreach (var rec in RecruitableStudentList)
                {
                    RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "RecruitPanel.NewStudentPanel.{0}",
                        rec.Character.Id);
                }

                RecruitableStudentList.Clear();
                OnStudentListChanged?.Invoke();
            });
        }

        protected override void OnUnload()
        {
            RecruitableStudentList.Clear();
            base.OnUnload();
        }

        /// <summary>
        /// Wraps a single entity in a one-item list so that single and batch recruits both reach
        /// OnRecruitStudents listeners.
        /// </summary>
        public void NotifyAddStudent(CharacterEntity characterEntity)
        {
            if (characterEntity == null)
            {
                return;
            }

            OnRecruitStudents?.Invoke(new List<CharacterEntity>() { characterEntity });
        }

        /// <summary>
        /// Precondition: the character's Job must be a Student with a student source, because the
        /// price is read from its current level without a null check.
        /// </summary>
        public RecruitableCharacter AddStudentCharacter(Character currentStudent)
        {
            RecruitableCharacter recruitableCharacter = new RecruitableCharacter(currentStudent);
            Student student = currentStudent.Job as Student;
            recruitableCharacter.price = student.studentSource.currentLevel.price;

            RecruitableStudentList.Add(recruitableCharacter);
            // Orders applicants by condition: 0 when there is none, 1 when the condition fails and
            // 2 when it passes, sorted ascending. For example, keys [2, 0, 1] become [0, 1, 2].
            // List.Sort is not stable, so applicants with equal keys may change places. Check()
            // runs again on every comparison.
            RecruitableStudentList.Sort((a, b) =>
            {
                var studentA = (Student)a.Character.Job;
                var studentB = (Student)b.Character.Job;
                int aa = 0;
                int bb = 0;
                if (a.Character.condition != null)
                {
                    aa = a.Character.condition.Check() ? 2 : 1;
                }

                if (b.Character.condition != null)
                {
                    bb = b.Character.condition.Check() ? 2 : 1;
                }

                return aa.CompareTo(bb);
            });
            // Unity's bool check on the box is false once it has been destroyed, and in that case
            // a fresh box is created with the count reset to 1.
            if (StudenttempBox)
            {
                totalCount++;
                StudenttempBox.InfoMessage.text = I18nMgr.GetFormartText("人数：入学申请", "新的入学申请已送达（{0}人）。", totalCount);
            }
            else
            {
                totalCount = 1;
                StudenttempBox = CommonMessageBox.NewSoftMessageBoxV2(I18nMgr.GetText("招生办"),
                    I18nMgr.GetFormartText("人数：入学申请", "新的入学申请已送达（{0}人）。", totalCount),
                    SpriteTable.GetSprite("Icon_入学申请"), OnClickStudentPanel,
                    lifeTime: 5f);
            }

            RedPointHelper.AddRedPointPrompt(Singleton<RedPointManager>.Instance, "RecruitPanel.NewStudentPanel.{0}",
                currentStudent.Id);
            // Listeners are told on the next update and not here, so adding many applicants in a
            // loop sends only one change event.
            onStudentListChangedTag = true;
            return recruitableCharacter;
        }

        /// <summary>
        /// Closes all UI states, then opens the recruit panel on tab 0, the student tab (the
        /// teacher module uses tab 1).
        /// </summary>
        private void OnClickStudentPanel()
        {
            UI_Main.Instance.PopAllStates();
            var uiPanelBase = UIPanelsCollecter.GetPanel("招募录取面板");
            UI_Main.Instance.PushState(uiPanelBase);
            uiPanelBase.GetComponent<TabControl>().SelectTab(0);
        }

        /// <summary>
        /// Each generated student goes through AddStudentCharacter, so adding a count of 3 re-sorts
        /// the list three times and raises the notification count by 3.
        /// </summary>
        public void AddStudent(int count, int Level = 1, bool haveCondition = true)
        {
            for (int i = 0; i < count; i++)
            {
                var character = Owner.CharacterGeneratorConfig.GenerateStudent(null, Level,
                    haveCondition);
                AddStudentCharacter(character);
            }
        }

        public void AddStudent(SecificCharacterAsset Addstudent)
        {
            // A null asset passes a null config, and that returns early when no character is
            // created.
            Character character = Character.CreateCharacterFromConfig(Addstudent?.CharacterConfig);
            if (character == null)
            {
                return;
            }

            CharacterGeneratorConfig.GenStudentCustomProperty(character);
            AddStudentCharacter(character);
        }

        /// <summary>
        /// Recruits only when the applicant was actually in the list, so a stale or repeated call
        /// does nothing. This path always raises the recruit events.
        /// </summary>
        public void RecruitStudent(RecruitableCharacter recruitableCharacter)
        {
            if (recruitableCharacter == null)
            {
                return;
            }

            if (RecruitableStudentList.Remove(recruitableCharacter))
            {
                RecruitStudent(recruitableCharacter.Character);
            }
        }

        /// <summary>
        /// Returns the new entity. When triggerEvent is false, the director event and
        /// OnRecruitStudents are skipped so batch callers can raise them once for the whole group.
        /// </summary>
        public CharacterEntity RecruitStudent(Character character, bool triggerEvent = true,
            Action<CharacterEntity>? onRecruit = null)
        {
            // Reputation changes before the entity exists, using the family and tag sum from
            // CalculateStudentRP.
            Module<RPModule>.Instance.ModifyRP(CalculateStudentRP(character), "招募学生");
            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "RecruitPanel.NewStudentPanel.{0}",
                character.Id);
            var characterEntity = Module<CharacterModule>.Instance.AddCharacterInstance(character);
            if (character.Job is Student student)
            {
                // Knowledge is cleared here and rebuilt by GenKnowledgeable further down, so the
                // recruited student starts only with the generated knowledge.
                student.Knowledge.Clear();
                student.SyncSecondProperty(false);
                // The school gains the entry fee for this student, recorded against the student's
                // source.
                Module<SchoolModule>.Instance.AddMoney(Module<SchoolModule>.Instance.GetEntryFee(student),
                    MoneyUseType.StudentEntry,
                    student.studentSource);
                //添加起跑线天赋
                var studentSourceInstance = student.studentSource;
                foreach (var item in StudentSourceGlobalConfig.instance.layerProperties)
                {
                    // Grants each layer property whose threshold is at or below the source layer,
                    // and only for layers under 100. For example, with layer 3 and thresholds 1
                    // and 5, only the first property is granted. A layer of 100 or more gets none.
                    if (item.item1 <= studentSourceInstance.layer && studentSourceInstance.layer < 100)
                    {
                        characterEntity.GetCharacterCustomProperty(item.item2);
                    }
                }

                onRecruitStudent?.Invoke(student);
            }

            CharacterGeneratorConfig.GenKnowledgeable(character);
            characterEntity.WakeUp(false);
            onRecruit?.Invoke(characterEntity);

            // Marks both the shared staff list and this module's list as changed, so the UI
            // refreshes on the next update.
            Module<CharacterModule>.Instance.commonRecruitSubModule.onStaffChangeTag = true;
            onStudentListChangedTag = true;

            if (triggerEvent)
            {
                Module<EventDirectorModule>.Instance.OnOtherEventHappen("招募学生");

                NotifyAddStudent(characterEntity);
            }

            return characterEntity;
        }

        /// <summary>
        /// Adds a family term of -2, -1, 0, +1 or +2 to the RPModify of every tag. For example, a
        /// Poor student (-1) with tags worth +2 and -1 gives 0. Any family type not listed adds
        /// nothing.
        /// </summary>
        private int CalculateStudentRP(Character character)
        {
            int rp = 0;
            switch (character.FamilyCircumstancesType)
            {
                case FamilyCircumstancesType.SuperPoor:
                    rp -= 2;
                    break;
                case FamilyCircumstancesType.Poor:
                    rp -= 1;
                    break;
                case FamilyCircumstancesType.Rich:
                    rp += 1;
                    break;
                case FamilyCircumstancesType.SuperRich:
                    rp += 2;
                    break;
            }

            foreach (var kv in character.Tags)
            {
                rp += kv.Value.Tag.RPModify;
            }

            return rp;
        }

        [Obsolete]
        public void RecruitStudent(IReadOnlyList<Character> characters, Action<CharacterEntity>? onRecruit = null,
            bool triggerEvent = true)
        {
            using var scope = CollectionPool.GetCollectionScope(out List<CharacterEntity> characterEntities);
            foreach (var character in characters)
            {
                if (character == null)
                {
                    continue;
                }

                var characterEntity = RecruitStudent(character, false, onRecruit);
                if (characterEntity != null)
                {
                    characterEntities.Add(characterEntity);
                }
            }

            OnRecruitStudents?.Invoke(characterEntities);
            if (triggerEvent)
            {
                Module<EventDirectorModule>.Instance.OnOtherEventHappen("招募学生");
            }
        }

        public void RecruitAllStudent()
        {
            using var scope = CollectionPool.GetCollectionScope(out List<CharacterEntity> characterEntities);
            // Reads the applicant list while recruiting; RecruitStudent(Character) does not change
            // this list, so iterating it here is allowed.
            foreach (var character in RecruitableStudentList)
            {
                try
                {
                    var characterEntity = RecruitStudent(character.Character, false);
                    if (characterEntity == null)
                    {
                        continue;
                    }

                    characterEntities.Add(characterEntity);
                }
                catch (Exception ex)
                {
                    // A failure on one applicant is logged and the loop goes on, so the rest are
                    // still recruited.
                    CLogger.LogException(ex);
                }
            }

            OnRecruitStudents?.Invoke(characterEntities);
            // The whole list is emptied afterwards, including applicants whose recruitment threw,
            // and the director event fires even when nothing was recruited.
            RecruitableStudentList.Clear();
            Module<EventDirectorModule>.Instance.OnOtherEventHappen("招募学生");
        }


        public void RecruitAllStudent(IEnumerable<RecruitableCharacter> recruitableCharacters)
        {
            using var scope = CollectionPool.GetCollectionScope(out List<CharacterEntity> characterEntities);
            foreach (var rec in recruitableCharacters)
            {
                try
                {
                    // Skips entries that are no longer pending, so a selection that has gone stale
                    // or holds duplicates recruits each applicant only once.
                    if (!RecruitableStudentList.Remove(rec))
                    {
                        continue;
                    }

                    var characterEntity = RecruitStudent(rec.Character, false);
                    if (characterEntity == null)
                    {
                        continue;
                    }

                    characterEntities.Add(characterEntity);
                }
                catch (Exception ex)
                {
                    CLogger.LogException(ex);
                }
            }

            OnRecruitStudents?.Invoke(characterEntities);
            Module<EventDirectorModule>.Instance.OnOtherEventHappen("招募学生");
        }

        /// <summary>
        /// Drops an applicant without recruiting them; passing notifyChanged false leaves the
        /// change flags to the caller.
        /// </summary>
        public void RemoveStudent(RecruitableCharacter recruitableCharacter, bool notifyChanged = true)
        {
            if (recruitableCharacter == null)
            {
                return;
            }

            if (!RecruitableStudentList.Remove(recruitableCharacter))
            {
                return;
            }

            RedPointHelper.ClearAllRedPoint(Singleton<RedPointManager>.Instance, "RecruitPanel.NewStudentPanel.{0}",
                recruitableCharacter.Character.Id);

            if (notifyChanged)
            {
                Module<CharacterModule>.Instance.commonRecruitSubModule.onStaffChangeTag = true;
                onStudentListChangedTag = true;
            }
        }

        /// <summary>
        /// Raises the event first and then resets the flag, so a change made while listeners run is
        /// cleared along with it.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            if (onStudentListChangedTag)
            {
                OnStudentListChanged?.Invoke();
                onStudentListChangedTag = false;
            }
        }

        /// <summary>
        /// True only when no live character has this id and no elite with this id has been
        /// generated yet.
        /// </summary>
        public bool CanRecruitEliteStudent(long id)
        {
            return !Module<CharacterModule>.Instance.CharacterEntities.ContainsKey(id) &&
                   !generatedEliteStudents.Contains(id);
        }

        public void AddSpecialStudent(string code)
        {
            // Accepts either the raw code value or its localized text, and takes the first config
            // that matches.
            var config = eliteStudentConfigs.FirstOrDefault(c =>
                c.codeI18n.Value == code || c.codeI18n.GetText() == code);
            if (config == null)
            {
                return;
            }

            // Because && binds tighter than ||, mod characters are refused only if they are
            // already live, while other characters are also refused if they were generated before.
            if (config.IsModCharacter &&
                Module<CharacterModule>.Instance.CharacterEntities.ContainsKey(config.UniqueId) ||
                !config.IsModCharacter && !CanRecruitEliteStudent(config.UniqueId))
            {
                Singleton<UIManager>.Instance.ShowTips(I18nMgr.GetFormartText("keyX已招募过", "{0}已招募过",
                    config.CharacterNameI18n.GetText()));
                return;
            }

            // If opening the character's mission graph succeeds, the UI closes and no student is
            // generated now.
            if (Module<MissionModule>.Instance.OpenGraphMission(config.greatPersonMission))
            {
                UI_Main.Instance.PopAllStates();
                return;
            }

            var character = Owner.CharacterGeneratorConfig.GenerateSpecialStudent(config,
                Module<StudentSourcesModule>.Instance.localStudentSource);
            // Adds the student as an applicant through the character module's instance rather than
            // recruiting at once.
            Module<CharacterModule>.Instance.StudentRecruitSubModule.AddStudentCharacter(character);
        }
    }

    public class RuntimeCharacterSelecterAttribute : Attribute
    {
    }

    public class SpecifiedCharacterSelecterAttribute : Attribute
    {
    }

    [CreateAssetMenu(menuName = "DataTable/Character/SecificCharacter")]
    public class SecificCharacterAsset : ScriptableObject
    {
        public bool needStaffRucruit = false;
        [I18nText(true)] public CharacterConfig CharacterConfig;

        /// <summary>
        /// Reads straight from CharacterConfig, so it requires the config to be set.
        /// </summary>
        public long Id => CharacterConfig.UniqueId;
    }

    class AddStudentFromSecificCharacter : GameEvent
    {

        public SecificCharacterAsset studentAsset;

        public override void Invoke()
        {
            // Adds the asset's character as an applicant; when the asset is null or yields no
            // character, AddStudent does nothing.
            Module<CharacterModule>.Instance.StudentRecruitSubModule.AddStudent(studentAsset);
        }

        public override string ToString()
        {
            return I18nMgr.GetText("新的入学申请");
        }
    }

    class AddTeacherFromSecificCharacter : GameEvent
    {
        public SecificCharacterAsset teacherAsset;
        public bool isRecruit;

        /// <summary>
        /// When recruited, it shows the name followed by the recruited label; otherwise it shows
        /// this event's label, a separator and the name.
        /// </summary>
        public override string GetText()
        {
            if (isRecruit)
            {
                return teacherAsset.CharacterConfig.CharacterNameI18n.GetText() + I18nMgr.GetText("已招募");
            }

            return ToString() + I18nMgr.GetText("：") + teacherAsset.CharacterConfig.CharacterNameI18n.GetText();
        }

        public override Sprite GetIcon()
        {
            return teacherAsset.CharacterConfig.Icon;
        }

        public override void Invoke()
        {
            // Teachers go to the teacher recruit module and every other job goes to the
            // other-staff module.
            var staffRecruit = teacherAsset.CharacterConfig.Profession.JobType == CharacterJobType.teacher
                ? Module<CharacterModule>.Instance.teacherRecruitSubModule
                : (StaffRecruitSubModuleBase)Module<CharacterModule>.Instance.otherStaffRecruitSubModule;
            if (isRecruit)
            {
                var characterEntity = Module<CharacterModule>.Instance.AddGreatStaff(teacherAsset);
                // Only great characters are announced; a null or non-great result is added without
                // notice.
                if (characterEntity != null && characterEntity.CharacterInfo.isGreat)
                {
                    staffRecruit.NotifyAddStaff(characterEntity);
                }
            }
            else
            {
                // Without isRecruit the character only becomes a staff applicant.
                staffRecruit.AddStaff(teacherAsset);
            }
        }

        public override string ToString()
        {
            return I18nMgr.GetText("新的入职申请");
        }
    }

    class AddSpecialStudentEvent : GameEvent
    {
        public SecificCharacterAsset config;

        public override void Invoke()
        {
            // Unity's bool check, so an asset that is missing or destroyed skips the event.
            if (!config) return;

            Character character = Module<CharacterModule>.Instance.CharacterGeneratorConfig
                .GenerateSpecialStudent(config.CharacterConfig,
                    Module<StudentSourcesModule>.Instance.localStudentSource);
            // Recruits at once with events and skips the applicant list.
            Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitStudent(character);
        }
    }

    public class Event_AddRecruitStudent : GameEvent
    {

        public int count;
        public int Level;
        public bool haveCondfition;


        /// <summary>
        /// Only count is set from the value; if the conversion fails it is logged and count keeps
        /// its old value.
        /// </summary>
        public override void SetValue(object value)
        {
            try
            {
                this.count = System.Convert.ToInt32(value);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public override void Invoke()
        {
            // Level and haveCondfition come from the serialized fields, and SetValue does not set
            // them.
            Module<CharacterModule>.Instance.StudentRecruitSubModule.AddStudent(count, Level, haveCondfition);
        }

        public override string ToString()
        {
            return count.ToString() + I18nMgr.GetText("个新的入学申请");
        }
    }

    public class AddCustomStudent : GameEvent
    {

        public Zennerix.CharacterSystem.TagSelecter tag;
        public Appearance[] appearance;

        public int grade = 1;
        public Sex sex;

        //可能会有男女外观区分
        public CharacterAppearanceGenerationConfig maleappearance;
        public CharacterAppearanceGenerationConfig femaleappearance;

        public int count;

        public bool haveCondfition;

        /// <summary>
        /// Only set by SetValue. An id that is not in the source dictionary passes null as the
        /// source.
        /// </summary>
        private long studentSourceID;
        public bool directRecruit; //是否直接录取（不用查看）
        public override void Invoke()
        {
            List<Character> newcharacters = new List<Character>();
            for (int i = 0; i < count; i++)
            {
                var studentSource = Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.GetValueOrDefault(studentSourceID);
                Character character = Module<CharacterModule>.Instance.CharacterGeneratorConfig.GenerateStudentV2(sex, grade,
                     studentSource, false);

                // The keys are copied first so that removing tags does not change the collection
                // being enumerated. The result is that each generated student carries only the
                // selected tag.
                foreach (var otherId in character.Tags.Keys.ToArray())
                {
                    character.RemoveTag(otherId);
                }

                character.AddTag(tag.tag);

                // appearance must hold at least count entries unless both gendered configs are set,
                // in which case the appearance for the student's sex is generated below instead.
                if (maleappearance == null || femaleappearance == null)
                    character.Appearance = appearance[i];

                if (maleappearance != null && femaleappearance != null)
                {
                    switch (character.Sex)
                    {
                        case Sex.male:
                            character.Appearance = maleappearance.GenAppearance();
                            break;
                        case Sex.female:
                            character.Appearance = femaleappearance.GenAppearance();
                            break;
                        // Uses the female appearance config.
                        case Sex.other: //其他性别给女生外观
                            character.Appearance = femaleappearance.GenAppearance();
                            break;
                        default:
                            break;
                    }
                }
                newcharacters.Add(character);
            }

            // Uses the batch overload, which raises one OnRecruitStudents and the director event
            // for the whole group.
            if (directRecruit)
                Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitStudent(newcharacters);//直接录取
            else
            {
                // Otherwise each student becomes an applicant, going through the sorting and
                // notification of AddStudentCharacter.
                foreach (var item in newcharacters)
                {
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.AddStudentCharacter(item);
                }
            }
        }

        public override string ToString()
        {
            if (directRecruit)
                return count.ToString() + I18nMgr.GetText("个新生入学");
            else
               return count.ToString() + I18nMgr.GetText("个新的入学申请");
        }

        public override void SetValue(object value)
        {
            // The base class handles the value first, and then it is also read as the student
            // source id.
            base.SetValue(value);

            try
            {
                this.studentSourceID = System.Convert.ToInt64(value);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }


    public class Event_AddRecruitTeacher : GameEvent
    {
        public int count;

        public override void Invoke()
        {
            try
            {
                // Errors from the teacher module are logged so that a failed event does not stop
                // its caller.
                Module<CharacterModule>.Instance.teacherRecruitSubModule.AddStaff(count);
            }
            catch (Exception ex)
            {
                CLogger.LogException(ex);
            }
        }

        public override string ToString()
        {
            return count.ToString() + I18nMgr.GetText("个新的入职申请");
        }
    }

    [System.Serializable]
    public class FakeTagEvent : GameEvent
    {
        public Type type;

        [TagBuffNs.TagSelecter] public long tag;

        /// <summary>
        /// Only writes the recruit module's tag fields. CancelDisable resets disabledTag to 0, and
        /// ForceAddOnce leaves disabledTag untouched.
        /// </summary>
        public override void Invoke()
        {
            switch (type)
            {
                case Type.Disable:
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.disabledTag = tag;
                    break;
                case Type.CancelDisable:
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.disabledTag = 0;
                    break;
                case Type.ForceAddOnce:
                    Module<CharacterModule>.Instance.StudentRecruitSubModule.forceAddTag = tag;
                    break;
            }
        }

        public enum Type
        {
            Disable,
            CancelDisable,
            ForceAddOnce
        }
    }

    /// <summary>
    /// Teacher recruitment reuses the generic staff base; it only supplies the config section, tab
    /// index 1, its own red point key pattern and the teacher job type.
    /// </summary>
    public class TeacherRecruitSubModule : StaffRecruitSubModuleBase<TeacherRaceConfig>
    {
        public override StaffRecruitConfig recruitConfig => config.teacherRecruitConfig;

        protected override int recruitPanelTabIndex => 1;

        public override string redPointKey => "RecruitPanel.NewTeacherPanel.{0}";

        protected override CharacterJobType JobType => CharacterJobType.teacher;
    }
}
