/*
 * Generates story missions from the school's student ranking and from club and departure events.
 * Selecting a character feeds a ranking of up to ten by select count, and the top entry becomes
 * the speaker of council, club and consultant petitions. When a ranked character leaves, a
 * LeaveCharacterData record is kept. MakeAStudentBack later turns the record with the most clicks
 * into a return mission and then drops it, and ConvertLeaveStudentToTeacher can rebuild such a
 * record as a new teacher. Ranking, leave records and marked characters are written to and
 * restored from the archive through StarCharacterSubModulePO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CharacterBehaviour;
using Cinemachine;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.Common;
using Zennerix.MissionSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.ExamNs;
using FrameworkNs.UtilitiesNs;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.CharacterNs;

using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.MajorNs;


using ProjectSchoolNs.UINs;
using Zennerix.CharacterSystem;



namespace ProjectSchoolNs
{
    /// <summary>
    /// Implements IArchiveableModule, so OnSaveArchive and OnLoadArchive persist the ranking, the
    /// leave records and the marked characters.
    /// </summary>
    public class StarCharacterSubModule : CharacterSubModule, IArchiveableModule
    {
        /// <summary>
        /// Ranked characters, sorted by SortRank in descending select count. SelectCountRankHash
        /// must hold exactly the same characters, so entries should only be added or removed
        /// through AddStarRankElement and RemoveStarRankElement.
        /// </summary>
        public List<StarCharacterData> SelectCountRank = new List<StarCharacterData>();
        /// <summary>
        /// Mirror of the characters in SelectCountRank, used as the membership test by
        /// OnSelectCharacter and OnCharacterLeave.
        /// </summary>
        private HashSet<CharacterEntity> SelectCountRankHash = new HashSet<CharacterEntity>();
        /// <summary>
        /// Marked characters; TryAddMarkCharacter and RemoveMarkCharacter keep this list in step
        /// with each entity's isMark flag.
        /// </summary>
        public List<CharacterEntity> MarkCharacters = new List<CharacterEntity>();
        public int maxMarkCharacterCount = 12;//最大关注人数
        StarCharacterSubModuleConfig config;//配置
        /// <summary>
        /// Only characters that were in SelectCountRank when they left get a record here.
        /// MakeAStudentBack consumes one record per call.
        /// </summary>
        List<LeaveCharacterData> LeaveCharacterDataList=new List<LeaveCharacterData>();//离校学生数据，重点关注的被移除名单之后会被记录在这里

        int CurrentTime;

        /// <summary>
        /// Raised after every add or removal of a mark so that listeners can refresh.
        /// </summary>
        public Action OnCharacterMarkChanged;


        #region 请愿
        void StudentClubPetitionEventTest()
        {
            new StudentClubPetitionEvent().Invoke();
        }
        /// <summary>
        /// 学生会请愿成立
        /// </summary>
        void MakeStudentPetitionCreateStudentCouncil()
        {
            long studentCouncilID = 4816940632415765407;
            if (!Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(studentCouncilID, out var orgA))
                return;

            if (!(orgA is Organization org))
                return;

            CharacterEntity character = null;
            // The ranked character with the highest select count speaks for the petition. If
            // nobody has been ranked yet, one random student is used, and without any student no
            // mission opens.
            if (SelectCountRank.Count > 0)
            {
                // Select counts are read live from the entities, so the list is re-sorted before
                // index 0 is taken.
                SortRank();
                character = SelectCountRank[0].character;
            }
            else
            {
                //随机选择一个学生
                var studentList = CharacterFinder.FindCharacter(count: 1, suitableGroupType: SuitableGroupType.Students);
                if (studentList.Count > 0)
                    character = studentList[0];
            }

            if (character == null)
                return;

            // These keys are the values the mission graph reads. Every petition method in this
            // file fills the same ClubName, Club, ClubType, clubMessage and character set.
            var porperty = new DynamicPorperty();
            var reward = Module<CharacterModule>.Instance.StarCharacterSubModule.config.StudentCouncilReward;
            porperty.TryAdd("ClubName", $"{org.GetOrganizationTemplateName()}");
            porperty.TryAdd("Club", org);
            porperty.TryAdd("ClubType", org.BuildFacility.facility.facilityType.FacilityTypeID);
            porperty.TryAdd("clubMessage", Framework.I18nMgr.GetText("")); //学生会成员都是为了帮助老师和同学解决疑难杂症
            porperty.TryAdd("character", character);
            var mission = OpenMission(porperty, config.CreateStudentCouncilPetitionMission);

            // 获取物品数据
            var itemList = (Dictionary<GameItem, int>)mission.porperty.GetPorperty("item list").value;
            // The rewards go into the mission's item list only for display; Dictionary.Add throws
            // if the same item appears twice in the reward list.
            if (reward != null)
                foreach (var a in reward)
                    itemList.Add(a.gameitem, a.count);

            // The items are actually granted when the mission closes, through the reward list
            // captured here.
            mission.OnMissionClose += () =>
            {
                if (reward == null)
                    return;
                foreach (var item in reward)
                {
                    Module<SchoolBagModule>.Instance.AddItem(item.gameitem, item.count);
                }
            };
        }
        /// <summary>
        /// 学生请愿新建社团
        /// </summary>
        void MakeStudentPetitionCreateClub()
        {
            // Club petitions open only once the school's technology level is above zero.
            if (Module<SchoolModule>.Instance.TechnologyLevel <= 0)
                return;

            // Candidates are clubs that have not been built yet, leaving out custom clubs.
            List<ClubBase> list = new();
            foreach (var (id, club) in Module<ClubModule>.Instance.ClubDict)
            {
                //排除自定义社团
                if (club is ProjectSchoolNs.ClubNs.CustomNs.CustomClub)
                    continue;
                if (!club.IsBuild)
                    list.Add(club);
            }

            // After the shuffle, list[0] is a random unbuilt club.
            CollectionUtility.RandomSort(list);

            if (list.Count > 0)
            {
                CharacterEntity character = null;
                if (SelectCountRank.Count > 0)
                {
                    SortRank();
                    character = SelectCountRank[0].character;
                }
                else
                {
                    //随机选择一个学生
                    var studentList = CharacterFinder.FindCharacter(count: 1, suitableGroupType: SuitableGroupType.Students);
                    if (studentList.Count > 0)
                        character = studentList[0];
                }
                if (character == null)
                    return;

                // The random club chosen after the shuffle.
                var targetClub = list[0];
                var porperty = new DynamicPorperty();

                // 按照模板的优先顺序，以第一个成功绑定的社团为准
                Organization org = null;
                // Templates are tried in configured order, and the first ID that resolves to an
                // Organization is used. If none resolves, no mission opens.
                foreach (var id in targetClub.ClubConfig.OrgTemplateIDs)
                {
                    if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(id, out var tempOrg) && tempOrg is Organization tmp)
                    {
                        org = tmp;
                        break;
                    }
                }
                if (org == null)
                    return;

                // The club's own creation reward, used both for the displayed item list and for
                // the grant on close.
                var reward = targetClub.ClubConfig.createClubReward;

                porperty.TryAdd("ClubName", $"{org.GetOrganizationTemplateName()}");
                porperty.TryAdd("Club", org);
                porperty.TryAdd("ClubType", org.BuildFacility.facility.facilityType.FacilityTypeID);
                porperty.TryAdd("clubMessage", targetClub.ClubConfig.petitionText.GetText());
                porperty.TryAdd("character", character);
                var mission = OpenMission(porperty, config.CreateClubPetitionMission);

                // 获取物品数据
                var itemList = (Dictionary<GameItem, int>)mission.porperty.GetPorperty("item list").value;
                if (targetClub.ClubConfig.createClubReward != null)
                    foreach (var a in targetClub.ClubConfig.createClubReward)
                        itemList.Add(a.gameitem, a.count);

                mission.OnMissionClose += () =>
                {
                    if (reward == null)
                        return;
                    foreach (var item in reward)
                    {
                        Module<SchoolBagModule>.Instance.AddItem(item.gameitem, item.count);
                    }
                };
            }
        }
        /// <summary>
        /// 请求顾问
        /// </summary>
        void MakeClubConsultantReminder()
        {
            // Candidates are built clubs whose coach slot has no member.
            List<ClubBase> list = new();
            foreach (var (id, club) in Module<ClubModule>.Instance.ClubDict)
            {
                if (club.IsBuild && club.ClubWidget.coachJobSlot.MemberCount == 0)
                    list.Add(club);
            }

            CollectionUtility.RandomSort(list);

            if (list.Count > 0)
            {
                CharacterEntity character = null;
                if (SelectCountRank.Count > 0)
                {
                    SortRank();
                    character = SelectCountRank[0].character;
                }
                else
                {
                    //随机选择一个学生
                    var studentList = CharacterFinder.FindCharacter(count: 1, suitableGroupType: SuitableGroupType.Students);
                    if (studentList.Count > 0)
                        character = studentList[0];
                }
                if (character == null)
                    return;

                var targetClub = list[0];
                var porperty = new DynamicPorperty();

                // 按照模板的优先顺序，以第一个成功绑定的社团为准
                Organization org = null;
                foreach (var id in targetClub.ClubConfig.OrgTemplateIDs)
                {
                    if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(id, out var tempOrg) && tempOrg is Organization tmp)
                    {
                        org = tmp;
                        break;
                    }
                }
                if (org == null)
                    return;

                porperty.TryAdd("ClubName", $"{org.GetName()}");
                porperty.TryAdd("Club", org);
                porperty.TryAdd("ClubType", org.BuildFacility.facility.facilityType.FacilityTypeID);
                porperty.TryAdd("clubMessage", targetClub.ClubConfig.petitionText.GetText());
                porperty.TryAdd("character", character);

                // Unlike the two petitions, this mission adds no item reward.
                OpenMission(porperty, config.MakeClubConsultantReminderMission);
            }
        }

        /// <summary>
        /// 请求顾问回显触发事件
        /// </summary>
        public class MakeClubConsultantReminderEvent : GameEvent
        {
            public override void Invoke()
            {
                // The consultant reminder needs technology level 1 or higher before it is raised.
                if (Module<SchoolModule>.Instance.TechnologyLevel >= 1)
                    Module<CharacterModule>.Instance.StarCharacterSubModule.MakeClubConsultantReminder();
            }
        }
        #endregion
        #region 推优
        /// <summary>
        /// Handler for ClubModule.OnClubMatchLevelUp. A null club falls back to the first value in
        /// ClubDict, and nothing happens when there are no clubs.
        /// </summary>
        public void OnClubLevelUp(ClubBase obj)
        {
            if (obj == null && Module<ClubModule>.Instance.ClubDict.Any())
            {
                obj = Module<ClubModule>.Instance.ClubDict.Values.First();
            }
            if (obj != null)
                MakeClubStarFinderEvent(obj);
        }
        /// <summary>
        /// Finds the member with the highest club ability power and opens the star finder mission
        /// for them, with that power as the reward number.
        /// </summary>
        public void MakeClubStarFinderEvent(ClubBase club)
        {
            //最闪耀的学生
            CharacterEntity star = null;

            // Every member of the club's member slot is cast to Student here and in the sort
            // below, so a member whose job is not a Student throws InvalidCastException.
            var list = club.ClubWidget.memberJobslot.GetMembers().ToList();
            if (list.Count > 1)
            {
                // Sorted in descending power so that index 0 is the strongest member, for example
                // powers 0.4, 0.9 and 0.6 order as 0.9, 0.6, 0.4.
                list.Sort((a, b) =>
                {
                    float aDate = ((Student)a.CharacterInfo.Job).GetClubData(club).ability.power;
                    float bDate = ((Student)b.CharacterInfo.Job).GetClubData(club).ability.power;
                    return bDate.CompareTo(aDate);
                });
            }
            // A club with no members opens no mission.
            star = list.Count > 0 ? list[0] : null;
            if (star == null)
                return;

            DynamicPorperty porperty = new DynamicPorperty();

            // 按照模板的优先顺序，以第一个成功绑定的社团为准
            Organization org = null;
            foreach (var id in club.ClubConfig.OrgTemplateIDs)
            {
                if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(id, out var tempOrg) && tempOrg is Organization tmp)
                {
                    org = tmp;
                    break;
                }
            }
            if (org == null)
                return;

            // Power is multiplied by 100 before the cast, so power 0.87 becomes 87 and power 2.5
            // becomes 250.
            var starPowerInt = (int)(((Student)star.CharacterInfo.Job).GetClubData(club).ability.power * 100);
            porperty.TryAdd("ClubName", $"{org.GetName()}");
            porperty.TryAdd("Club", org);
            porperty.TryAdd("ClubType", org.BuildFacility.facility.facilityType.FacilityTypeID);
            porperty.TryAdd("clubMessage", club.ClubConfig.petitionText.GetText());
            porperty.TryAdd("character", star);
            porperty.TryAdd("characterName", star.CharacterInfo.Name.GetText());
            porperty.TryAdd("reward", starPowerInt);
            OpenMission(porperty, config.StarFinderMission);

        }
        #endregion
        /// <summary>
        /// 打开一个任务，详见Mission和MissionBoard的说明
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="mission"></param>
        MissionGrph OpenMission(DynamicPorperty dp, long mission)
        {
            // All mission openings go through MissionModule.OpenGraphMission, which takes the
            // mission config ID and the property bag that the graph reads.
            return Module<MissionModule>.Instance.OpenGraphMission(mission, dp);
        }

        public GameDayTimePoint OnDayChanged { get; set; }

        /// <summary>
        /// The config is loaded before the handlers subscribe, because both handlers read config
        /// fields.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<StarCharacterSubModuleConfig>();
            // Method group resolution binds the one-parameter OnCharacterLeave overload to this
            // event.
            Module<CharacterModule>.Instance.OnCharacterRemove += OnCharacterLeave;
            Module<ClubModule>.Instance.OnClubMatchLevelUp += OnClubLevelUp;
        }

        /// <summary>
        /// Removes the same two handlers that OnLoad added, so that an unloaded module receives no
        /// further callbacks.
        /// </summary>
        protected override void OnUnload()
        {
            base.OnUnload();
            Module<CharacterModule>.Instance.OnCharacterRemove -= OnCharacterLeave;
            Module<ClubModule>.Instance.OnClubMatchLevelUp -= OnClubLevelUp;
        }
        #region 交互统计数据排行
        /// <summary>
        /// 添加一名学生的记录
        /// </summary>
        /// <param name="characterEntity"></param>
        void AddStarRankElement(CharacterEntity characterEntity)
        {
            // Adds to the list and the hash together so that the two stay in step.
            SelectCountRank.Add(new(characterEntity));
            SelectCountRankHash.Add(characterEntity);
        }
        /// <summary>
        /// 去除学生的记录
        /// </summary>
        /// <param name="characterEntity"></param>
        void RemoveStarRankElement(CharacterEntity characterEntity)
        {
            // Walks backwards so that removals do not shift the indexes still to be visited.
            for (int i = SelectCountRank.Count - 1; i >= 0; i--)
            {
                if (SelectCountRank[i].character == characterEntity)
                    SelectCountRank.Remove(SelectCountRank[i]);
            }
            SelectCountRankHash.Remove(characterEntity);
        }
        /// <summary>
        /// 去除学生的记录
        /// </summary>
        /// <param name="data"></param>
        void RemoveStarRankElement(StarCharacterData data)
        {
            // Removes one known entry from both collections without searching by character.
            SelectCountRankHash.Remove(data.character);
            SelectCountRank.Remove(data);
        }
        /// <summary>
        /// 学生记录排序
        /// </summary>
        void SortRank()
        {
            // Descending order: counts 3, 8 and 5 become 8, 5, 3, so index 0 is the most selected
            // and the last index the least.
            SelectCountRank.Sort((a, b) => b.SelectCount.CompareTo(a.SelectCount));
        }
        /// <summary>
        /// 当选中一名学生
        /// </summary>
        /// <param name="selectCharacter"></param>
        public void OnSelectCharacter(CharacterEntity selectCharacter)
        {
            // Called for each selection; keeps at most ten characters ranked by SelectCount.
            if (selectCharacter == null)//首先选中的对象不能为空
                return;

            // Drops null entries before the count and index checks below use the list.
            SelectCountRank.RemoveAll(t => t == null);

            // A character already ranked is not added again, but its count may have changed, so
            // only the order is refreshed.
            if (SelectCountRankHash.Contains(selectCharacter))//如果以前已经做过记录，则简单重新排序即可
            {
                SortRank();
                return;
            }

            // The ranking fills up to ten entries unconditionally.
            if (SelectCountRank.Count < 10)//10以下时直接添加
            {
                AddStarRankElement(selectCharacter);
                SortRank();
            }
            else
            {
                // When the ranking is full, the new character must beat the last entry, which
                // after the previous sort held the lowest count. For example, with last count 4 a
                // character at 5 replaces it, while one at 4 does not, because the test is strict.
                int lastStar = SelectCountRank.Count - 1;
                var lastStarData = SelectCountRank[lastStar];//最后的元素
                if (selectCharacter.SelectCount > lastStarData.SelectCount)
                {
                    RemoveStarRankElement(lastStarData);
                    AddStarRankElement(selectCharacter);
                    SortRank();
                }
            }
        }
        #endregion
        #region 关注
        /// <summary>
        /// 能否新增关注
        /// </summary>
        public bool CanMark => MarkCharacters.Count < maxMarkCharacterCount;
        /// <summary>
        /// 添加关注
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public bool TryAddMarkCharacter(CharacterEntity character)//关注
        {
            // A character already marked returns false without a message.
            if (MarkCharacters.Contains(character))
                return false;

            // At the limit (12 by default) a message box is shown and nothing changes.
            if (MarkCharacters.Count >= maxMarkCharacterCount)
            {
                CommonMessageBox.NewBox(Framework.I18nMgr.GetText("无法关注我"),
                    Framework.I18nMgr.GetText("你关注的人太多，已经达到上限了"),
                    character.CharacterInfo.Icon,
                    ButtonConfig: new CommonButton.CommonButtonConfig[] { CommonButton.NewConfirmConfigPositive(null) },
                    canClose: true, Mask: false,
                    templateKey: "CommonMessageBox2");

                return false;
            }
            // The list, the entity flag and the change event are updated together.
            MarkCharacters.Add(character);
            character.isMark = true;
            OnCharacterMarkChanged?.Invoke();
            return true;
        }
        /// <summary>
        /// 移除关注
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public void RemoveMarkCharacter(CharacterEntity character)
        {
            // The flag is cleared and listeners are notified even if the character was not in the
            // list.
            MarkCharacters.Remove(character);
            character.isMark = false;
            OnCharacterMarkChanged?.Invoke();
        }
        #endregion
        /// <summary>
        /// Archive shape: characters are stored by Id, and leave records are stored whole.
        /// </summary>
        [Serializable]
        public class StarCharacterSubModulePO : ArchiveData
        {
            public List<long> SelectCountRank = new List<long>();
            public List<LeaveCharacterData> LeaveCharacterDataList = new List<LeaveCharacterData>();
            public List<long> Markcharacter = new List<long>();
        }
        /// <summary>
        /// Rebuilds runtime state from the archive. Ids whose entity no longer exists are skipped.
        /// </summary>
        public void OnLoadArchive(ArchiveContext archiveContext)
        {
            StarCharacterSubModulePO po = archiveContext.GetData<StarCharacterSubModulePO>();
            foreach (var id in po.SelectCountRank)
            {
                var ce = Module<CharacterModule>.Instance.GetCharacterEntity(id);
                // HashSet.Add returns false for an Id seen before, so a duplicate Id in the
                // archive adds only one ranking entry.
                if (ce != null && SelectCountRankHash.Add(ce))
                {
                    SelectCountRank.Add(new StarCharacterData(ce));
                }
            }
            // The saved order is not relied on, because the ranking is re-sorted after loading.
            SortRank();

            // Leave records are replaced, not merged, and a null list in the archive leaves them
            // empty.
            LeaveCharacterDataList.Clear();
            if (po.LeaveCharacterDataList != null)
            {
                LeaveCharacterDataList.AddRange(po.LeaveCharacterDataList);
            }

            foreach (var id in po.Markcharacter)
            {
                var ce = Module<CharacterModule>.Instance.GetCharacterEntity(id);
                if (ce != null)
                {
                    // Marks are restored through each entity's MarkCharacter call rather than by
                    // filling MarkCharacters directly here.
                    ce.MarkCharacter();
                }
            }
        }
        /// <summary>
        /// Clears and refills the archive lists from current state, skipping ranking entries whose
        /// entry or character is null.
        /// </summary>
        public void OnSaveArchive(ArchiveContext archiveContext)
        {
            StarCharacterSubModulePO po = archiveContext.GetData<StarCharacterSubModulePO>();
            po.SelectCountRank.Clear();
            foreach (var item in SelectCountRank)
            {
                if (item != null && item.character != null)
                    po.SelectCountRank.Add(item.character.Id);
            }

            po.LeaveCharacterDataList.Clear();
            po.LeaveCharacterDataList.AddRange(LeaveCharacterDataList);

            po.Markcharacter.Clear();
            // Only the marked characters' Ids are written; the entities are looked up again on
            // load.
            foreach (var character in MarkCharacters)
            {
                po.Markcharacter.Add(character.Id);
            }
        }
        /// <summary>
        /// 每日领取推荐奖励
        /// </summary>
        /// <param name="characterEntity"></param>
        internal void SalaryPation(CharacterEntity characterEntity)
        {
            // curCoolDown is the time left before the next petition. For example, with a cooldown
            // of 10, totalTime 25 and lastTime 12, the elapsed time is 13, so curCoolDown is -3
            // and the mission opens.
            curCoolDown = config.PetitionCoolDown - (Module<TimeModule>.Instance.totalTime - lastTime);
            // The elapsed time must strictly exceed the cooldown; an elapsed time exactly equal to
            // it does not open the mission.
            if (Module<TimeModule>.Instance.totalTime - lastTime > config.PetitionCoolDown)
            {
                Module<MissionModule>.Instance.OpenGraphMission(
                    config.SalaryPetitionMission,
                    new[] { new MemoryLink(characterEntity, "CurCharacter") });

                // Restarting the cooldown happens only when a mission was actually opened.
                lastTime = Module<TimeModule>.Instance.totalTime;
            }
        }
        /// <summary>
        /// Time of the last salary petition on TimeModule.totalTime; OnSaveArchive does not write
        /// it.
        /// </summary>
        float lastTime;
        float curCoolDown;

        /// <summary>
        /// Handler for CharacterModule.OnCharacterRemove: a ranked character leaves a record with
        /// the default reason normal and leaves the ranking, and a marked character is unmarked.
        /// </summary>
        public void OnCharacterLeave(CharacterEntity ce)
        {
            if (SelectCountRankHash.Contains(ce))
            {
                LeaveCharacterData data = new(ce);
                LeaveCharacterDataList.Add(data);
                RemoveStarRankElement(ce);
                SortRank();
            }
            if (MarkCharacters.Contains(ce))
            {
                RemoveMarkCharacter(ce);
            }
        }
        /// <summary>
        /// Variant with an explicit reason that returns the new record, or null when the character
        /// was not ranked. Unlike the handler above, it leaves marks untouched.
        /// </summary>
        public LeaveCharacterData OnCharacterLeave(CharacterEntity ce, LeaveReason reason)
        {
            if (SelectCountRankHash.Contains(ce))
            {
                LeaveCharacterData data = new(ce);
                data.leaveReason = reason;
                LeaveCharacterDataList.Add(data);
                RemoveStarRankElement(ce);
                SortRank();
                return data;
            }
            return null;
        }
        #region 毕业与离校
        /// <summary>
        /// 离校原因
        /// </summary>
        public enum LeaveReason
        {
            /// <summary>
            /// Each reason selects a different set of return missions in MakeAStudentBack.
            /// </summary>
            normal,
            Graduate,
            Fire,//解雇
            resign//辞职
        }
        /// <summary>
        /// 学生被推荐次数越多，越有可能再回到学校
        /// </summary>
        public void MakeAStudentBack()
        {
            LeaveCharacterData temp = null;

            // pow starts at 0 and the comparison is strict, so a record with zero clicks is never
            // chosen, and among equal counts the earliest record wins.
            float pow = 0;
            foreach (var data in LeaveCharacterDataList)
            {
                // Only records whose job was student are candidates.
                if (data.job == CharacterJobType.student)
                {
                    // 离开时间在minBackTime天之前的学生才算是候选
                    if (Module<TimeModule>.Instance.TotalDay - data.leaveTime > config.MinBackTime)
                    {
                        int count = data.clickCount;
                        if (pow < count)
                        {
                            temp = data;
                            pow = count;
                        }
                    }
                }

            }
            // No qualifying record means no mission and no change to the list.
            if (temp != null)
            {
                // Builds a 128 by 128 sprite from the stored appearance for the mission to show.
                Sprite icon = Sprite.Create(
                   SingletonMonoBehaviour<CharacterIconGenerator>.Instance.GenIcon(temp.appearance),
                        new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));

                var porperty = new DynamicPorperty();
                porperty.SetPorperty("StudentData", temp);
                porperty.SetPorperty("StudentIcon", icon);

                // Picks the mission config by leave reason.
                switch (temp.leaveReason)
                {
                    case LeaveReason.normal:
                        OpenStudentBackMission(porperty, config.Graduate_normalStudentBack);
                        break;
                    case LeaveReason.Graduate:
                        // Score thresholds: above 90 is top, 60 to 90 is normal and below 60 is
                        // bad, so exactly 90 counts as normal.
                        if (temp.ExamScore > 90)
                        {
                            OpenStudentBackMission(porperty, config.Graduate_topStudentBack);
                        }
                        else if (temp.ExamScore >= 60)
                        {
                            OpenStudentBackMission(porperty, config.Graduate_normalStudentBack);
                        }
                        else
                        {
                            OpenStudentBackMission(porperty, config.Graduate_badStudentBack);
                        }
                        break;
                    case LeaveReason.Fire:
                        // Discipline thresholds: below 0.25 is bad, above 0.8 is good, anything
                        // else is normal. A record that never had a discipline property keeps 0
                        // and falls into the bad branch.
                        if (temp.discipline < 0.25f)
                        {
                            OpenStudentBackMission(porperty, config.Fire_badStudentBack);
                        }
                        else if (temp.discipline > 0.8f)
                        {
                            OpenStudentBackMission(porperty, config.Fire_goodStudentBack);
                        }
                        else
                        {
                            OpenStudentBackMission(porperty, config.Fire_normalStudentBack);
                        }
                        break;
                    case LeaveReason.resign:
                        OpenStudentBackMission(porperty, config.resign_StudentBack);
                        break;
                }

                // The chosen record is removed, so each departed student returns at most once.
                LeaveCharacterDataList.Remove(temp);
            }
        }
        /// <summary>
        /// 招聘离校学生为教师
        /// </summary>
        /// <returns></returns>
        public void ConvertLeaveStudentToTeacher(LeaveCharacterData data, int power)
        {
            //计算出他的科目倾向
            //四项属性汇总
            float[] threeProperty = new float[]
            {
                data.secondProperty.Science,
                data.secondProperty.Culture,
                data.secondProperty.Sports,
                data.secondProperty.Arts,
            };
            // Finds the index of the largest of Science, Culture, Sports and Arts. The comparison
            // is strict, so ties keep the earlier index: Science 0.4, Culture 0.7, Sports 0.7
            // gives index 1.
            float db = threeProperty[0];
            int preferenceIndex = 0;
            for (int i = 0; i < threeProperty.Length; i++)
            {
                if (threeProperty[i] > db)
                {
                    db = threeProperty[i];
                    preferenceIndex = i;
                }
            }
            TeacherRaceConfig staffRaceConfig = null;
            // A power of -1 picks a race from the generation row above the school level's own (the
            // level's row is schoolLv - 1, so level 3 reads the fourth row); any other value is used
            // as an index into the recruit markets.
            if (power == -1)
                staffRaceConfig = (Module<CharacterModule>.Instance.teacherRecruitSubModule.recruitConfig.GenerationLevels[Module<SchoolModule>.Instance.schoolLv] as StaffGenerationLevel<TeacherRaceConfig>).races.GetRandomOne();
            else
                staffRaceConfig = (TeacherRaceConfig)Module<CharacterModule>.Instance.teacherRecruitSubModule.markets[power].config.pool.GetRandomOne();

            // The index is cast straight to CategoryType, so the array order above decides which
            // category each index names.
            var categoryType = (CategoryType)preferenceIndex;

            // The generated teacher supplies race, stats and clothes, while the name is then
            // replaced by the stored student name with an empty key.
            var character = Module<CharacterModule>.Instance.CharacterGeneratorConfig.GenerateTeacherV2(data.sex, categoryType, staffRaceConfig);
            //名字用回老师的名字
            character.Name.Key = "";
            character.Name.Value = data.name;

            // The student's stored appearance is kept, and only the four clothing slots are taken
            // from the generated teacher.
            var appearance = data.appearance;
            //衣服设置为老师的衣服，以下直接复制
            appearance.Suit = character.Appearance.Suit;
            appearance.Upper = character.Appearance.Upper;
            appearance.Lower = character.Appearance.Lower;
            appearance.Shoe = character.Appearance.Shoe;

            appearance.Physique += 0.2f;//身材在学生的基础上增大0.2
            character.Appearance = appearance;
            character.AddTag(config.ConvertTeacherTag);//带上系统标签
            // The instance must be created before its select count, visibility and position are
            // set on the returned entity.
            var ce = Module<CharacterModule>.Instance.AddCharacterInstance(character);
            // Carries the student's click count over, so the teacher starts with the same
            // popularity.
            ce.SelectCount = data.clickCount;
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(ce);
            ce.WakeUp(false);
            ce.IsGoOut = true;
            ce.SetVisable(true);
            // The new teacher appears at the school gate and is then registered through attendance
            // login.
            ce.SetPosition(Module<MapModule>.Instance.MapRoot.SchoolGateRoot.position);
            Module<CharacterModule>.Instance.AttendanceLogin(ce);
        }
        /// <summary>
        /// 学生回归的任务
        /// </summary>
        void OpenStudentBackMission(DynamicPorperty dp, StarCharacterSubModuleConfig.BackConfig cur)
        {
            // The return text and the StudentData and StudentIcon set by MakeAStudentBack are all
            // in the bag before the mission opens.
            dp.SetPorperty("StudentBackText", cur.BackText.GetText());
            MissionGrph mission = Module<MissionModule>.Instance.OpenGraphMission(cur.Mission_StudentBack, dp);

            // The mission's item list and effect list are filled for display; a repeated item in
            // gameitemReward makes Dictionary.Add throw.
            var itemList = (Dictionary<GameItem, int>)mission.porperty.GetPorperty("item list").value;
            var effectList = (List<I_Effect>)mission.porperty.GetPorperty("effect list").value;

            //添加回归奖励
            if (cur.gameitemReward != null)
                foreach (var a in cur.gameitemReward)
                    itemList.Add(a.gameitem, a.count);

            // Effects are appended to the displayed effect list as they are.
            if (cur.effect != null)
                effectList.AddRange(cur.effect);


            //获取奖励
            var reward = cur.gameitemReward;
            // Rewards and effects are captured for the close callback, which grants items,
            // skipping null items, and invokes each non-null effect.
            var effect = cur.effect;
            mission.OnMissionClose +=
                () =>
                {
                    if (reward != null)
                        foreach (var item in reward)
                            if (item.gameitem)
                                Module<SchoolBagModule>.Instance.AddItem(item.gameitem, item.count);
                    if (effect != null)
                        foreach (var eff in effect)
                            eff?.Invoke();

                };
        }
        /// <summary>
        /// 离开的学生数据集结
        /// </summary>
        [Serializable]
        public class LeaveCharacterData : TextUtility.I_GetDataText
        {
            /// <summary>
            /// Snapshot of a departed character, serialized inside the archive and shown through
            /// GetDataText.
            /// </summary>
            public string name;
            public Zennerix.CharacterSystem.Appearance appearance;
            public Sex sex;
            /// <summary>
            /// Day on TimeModule.TotalDay when the character left; MakeAStudentBack compares it
            /// with MinBackTime.
            /// </summary>
            public int leaveTime;

            public int Term;

            public string classRoomName;
            /// <summary>
            /// The character's SelectCount at departure, used by MakeAStudentBack to pick the most
            /// clicked record.
            /// </summary>
            public int clickCount;
            public CharacterJobType job;
            public float leaveSatisfaction;
            public LeaveReason leaveReason;
            public float discipline;//被开除时的纪律分

            public int universityID;//如果是毕业生
            public float ExamScore;
            public ExamAssess examAssess;

            public BaseProperty baseProperty; //基础属性 , 面板上的六维属性
            public SecondProperty secondProperty;
            public float TeachingAbility;
            public float ManagingAbility;
            public float ResearchingAbility;
            public float CultivatingAbility;


            /// <summary>
            /// Parameterless constructor used when a record is created without an entity, giving
            /// the two property objects non-null values.
            /// </summary>
            public LeaveCharacterData()
            {
                baseProperty = new BaseProperty();
                secondProperty = new SecondProperty();
            }
            /// <summary>
            /// Fills the common fields from any character; student and teacher fields are filled
            /// only when the job has that type, and the others keep their defaults.
            /// </summary>
            public LeaveCharacterData(CharacterEntity ce)
            {
                name = ce.CharacterInfo.CharacterName;
                appearance = ce.CharacterInfo.Appearance;
                sex = ce.CharacterInfo.Sex;
                clickCount = ce.SelectCount;
                leaveTime = Module<TimeModule>.Instance.TotalDay;

                leaveSatisfaction = ce.CharacterInfo.Satisfaction;
                job = ce.Job.JobType;
                // A non-student leaves universityID, ExamScore, Term and discipline at their
                // defaults.
                if (ce.Job is Student student)
                {
                    universityID = student.TargetMajor.id;
                    ExamScore = student.ExaminationResult.ExamScore;
                    examAssess = student.ExaminationResult.ExamAssess;

                    baseProperty = ce.CharacterInfo.baseProperty;
                    secondProperty = student.SecondProperty;

                    // Stored as the school's Term plus one.
                    Term = Module<SchoolModule>.Instance.Term + 1;
                    if (student.OwnerClass != null)
                        classRoomName = student.OwnerClass.GetName();
                    // 纪律分
                    ce.TryGetCharacterCustomProperty(CharacterCustomPropertyType.DisciplineProperty, out DisciplineProperty goodnessProperty);
                    // Discipline is copied only when the character has a discipline property;
                    // otherwise it stays 0.
                    if (goodnessProperty != null)
                    {
                        discipline = goodnessProperty.Value;
                    }
                }
                // Teacher ability values are stored only for teachers.
                if (ce.Job is Teacher teacher)
                {
                    TeachingAbility = teacher.TeachingAbility.Value;
                    ManagingAbility = teacher.ManagingAbility.Value;
                    ResearchingAbility = teacher.ResearchingAbility.Value;
                    CultivatingAbility = teacher.CultivatingAbility.Value;
                }

            }

            /// <summary>
            /// Resolves text keys to display strings for this record.
            /// </summary>
            public string GetDataText(string key)
            {

                switch (key)
                {
                    case nameof(name):
                        return name;
                    case nameof(leaveTime):
                        // Integer division runs before CeilToInt, so leaveTime 30 gives 30 / 28 =
                        // 1, plus 1, which shows as 2.
                        return Mathf.CeilToInt(leaveTime / 28 + 1).ToString();
                    case "university":
                        var major = Module<TargetMajorModule>.Instance.GetTargetMajor(universityID);
                        if (major != null)
                            return major.GetName();
                        return "";
                    case "examResult":
                        return TextTable.GetExamAssess(examAssess).Item1;
                    case "leaveReason":
                        return Framework.ConfigMgr.GetConfig<StarCharacterSubModuleConfig>().GetLeaveReason(leaveReason, job);
                    case "term":
                        return Term.ToString();
                    case "classRoom":
                        return classRoomName;
                    // Unknown keys fall back to the name.
                    default:
                        return name;
                }
            }
        }
        #endregion
        #region 历史数据库
        public enum StarCharacterLevel
        {
            superStar,//超级偶像
            leader,//领袖
            famous,//著名
            nobady,//无名之辈
        }
        /// <summary>
        /// Ranking entry that reads its count and name live from the character, giving 0 and an
        /// empty name when the character is null.
        /// </summary>
        public class StarCharacterData
        {
            [HideInInspector]
            public CharacterEntity character;
            public int SelectCount => character?.SelectCount ?? 0;
            public string name => character?.CharacterInfo.CharacterName ?? "";
            public StarCharacterLevel level = StarCharacterLevel.nobady;
            public StarCharacterData(CharacterEntity character)
            {
                this.character = character;
            }

        }
        #endregion
        #region 学生回归
        public class StudentBackEvent : GameEvent
        {
            public override void Invoke()
            {
                // Exceptions from MakeAStudentBack are logged, not rethrown, so a failure does not
                // propagate out of the event.
                try
                {
                    Module<CharacterModule>.Instance.StarCharacterSubModule.MakeAStudentBack();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        #endregion
        #region 学生会创建社团事件
        /// <summary>
        /// 处理流程：学生会成员-->申请承认-->任务：大家支持你-->主持人-->奖励道具
        /// </summary>
        public class StudentClubPetitionEvent : GameEvent
        {
            [OrganizationSelector]
            public long StudentCouncilID = 4816940632415765407;//学生会的组织ID
            /// <summary>
            /// Chooses which petition to open depending on whether any organization exists for
            /// StudentCouncilID.
            /// </summary>
            public override void Invoke()
            {
                Module<OrganizationModule>.Instance.TryGetOrgainzations(StudentCouncilID, out var list);
                // With no organization under that ID, the council petition opens; otherwise a club
                // petition opens.
                if (list == null || !list.Any())
                {
                    Module<CharacterModule>.Instance.StarCharacterSubModule.MakeStudentPetitionCreateStudentCouncil();
                }
                else
                {
                    Module<CharacterModule>.Instance.StarCharacterSubModule.MakeStudentPetitionCreateClub();
                }
            }
        }
        #endregion
    }
}
