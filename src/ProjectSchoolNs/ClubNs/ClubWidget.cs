/*
 * ClubWidget binds an organization to its club runtime. OnInit registers with ClubModule, resolves
 * the coach, captain and member job slots, and subscribes to the room's furniture changes. OnStart
 * scans the room for training slots and courts. OnEnd and OnRelease undo this. Members sit in a
 * Student-keyed dictionary that the captain and member slot events fill. Courts sit in a list with
 * a cached strongest court. LoadPO and SavePO persist flags, courts, teams and per-member slot
 * data. GetAbilityEffect combines talent, coach, court and organization terms into one training
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FancyScrollView;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using Zennerix.MissionSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs.CustomNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ClubNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.ClubNs
{
    [PersistentObject]
    [Serializable]
    public class ClubWidget : OrganizationWidget
    {
        /// <summary>
        /// Not serialized; set in OnInit from RegisterClubWidget, and InitJobSlots and later code
        /// read its config.
        /// </summary>
        [NonSerialized] private ClubBase club;

        /// <summary>
        /// Null when the coach slot is empty or its member's job is not a Teacher.
        /// </summary>
        public Teacher coach => this.coachJobSlot?.GetMember()?.Job as Teacher;

        /// <summary>
        /// Evaluates the coach curve at the coach's teaching ability and returns 0 with no coach.
        /// coachItem differs: it evaluates the curve at 0 instead, so it can be nonzero.
        /// </summary>
        public float coachFactor
        {
            get
            {
                if (this.coach != null)
                {
                    return Module<ClubModule>.Instance.config.furnitureTrainParameters.cotchAbilityToTrainEffectCurve
                        .Evaluate(this.coach.TeachingAbility.Value);
                }

                return 0;
            }
        }

        /// <summary>
        /// Filled by AddMember and emptied by RemoveMember through the slot events; InitJobSlots
        /// clears it first.
        /// </summary>
        [NonSerialized] private Dictionary<Student, ClubMember> memberDict;
        public Dictionary<Student, ClubMember> MemberDict => this.memberDict;
        /// <summary>
        /// Holds both own-room and external courts; not serialized, so it is rebuilt by
        /// OnFurnitureListChanged and by LoadPO's deferred restore.
        /// </summary>
        [NonSerialized] private List<IClubTrainCourt> courts;
        public List<IClubTrainCourt> Courts => this.courts;
        /// <summary>
        /// Per-member slot assignments. LoadPO takes the saved list by reference, SavePO hands this
        /// same list back, and SaveFurniturPO rebuilds it in place.
        /// </summary>
        [NonSerialized] private List<FurnitureTrainingPO> furnitureTrainingData;
        [NonSerialized] public bool AutoRecruit;

        /// <summary>
        /// 是否自动选择队长
        /// </summary>
        [NonSerialized] public bool AutoSelectCaptain;

        /// <summary>
        /// 是否自动填充队员
        /// </summary>
        [NonSerialized] public bool AutoFillPoint;

        /// <summary>
        /// Assigned in InitJobSlots from the organization's job slots.
        /// </summary>
        public SingleJobSlot coachJobSlot { get; private set; }
        public SingleJobSlot captainJobSlot { get; private set; }
        public MutiplyJobSlot memberJobslot { get; private set; }

        /// <summary>
        /// Used by GetAbilityEffect; with no coach the curve is evaluated at ability 0.
        /// </summary>
        public float coachItem => Module<ClubModule>.Instance.config.furnitureTrainParameters.cotchAbilityToTrainEffectCurve
            .Evaluate(this.coach?.TeachingAbility.Value ?? 0);

        public ClubBase Club => this.club;

        public ClubConfig ClubConfig => this.club?.ClubConfig;

        /// <summary>
        /// 最高战力的球场抗战力
        /// </summary>
        [NonSerialized] public IClubTrainCourt MaxPowerCourt;

        /// <summary>
        /// Lazily caches the first court when none is cached, then returns the score of that
        /// court's first team; 0 when there are no courts.
        /// </summary>
        public int totalPower
        {
            get
            {
                if (this.MaxPowerCourt == null)
                {
                    if (this.courts.Count > 0)
                    {
                        this.MaxPowerCourt = this.courts[0];
                    }
                }

                if (this.MaxPowerCourt != null)
                {
                    return this.MaxPowerCourt.Teams[0].GetScore();
                }

                return 0;
            }
        }

        /// <summary>
        /// Rebuilt on every furniture change from slots whose type is listed in the club config.
        /// </summary>
        [NonSerialized] public List<InteractiveSlot> trainSlots;

        /// <summary>
        /// Filled at the end of OnInit, so the first furniture scan must come later, as it does in
        /// OnStart, or no training slots would match.
        /// </summary>
        [NonSerialized] public HashSet<int> TrainInteractiveSlotType;

        /// <summary>
        /// Collections are created before registration, and club must be set before InitJobSlots
        /// reads club.ClubConfig.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();
            this.courts ??= new List<IClubTrainCourt>();
            this.furnitureTrainingData ??= new List<FurnitureTrainingPO>();
            this.memberDict ??= new Dictionary<Student, ClubMember>();
            this.TrainInteractiveSlotType = new HashSet<int>();
            this.club = Module<ClubModule>.Instance.RegisterClubWidget(this);


            this.InitJobSlots();
            this.organization.MapFacility.Room.OnFurnitureListChanged +=
                this.OnFurnitureListChanged;
            foreach (var item in this.ClubConfig.TrainInteractiveSlotTypeList)
            {
                this.TrainInteractiveSlotType.Add(item.InteractiveSlotTypeID);
            }
        }

        /// <summary>
        /// Runs the first furniture scan before ClubModule sets the widget up, so courts and slots
        /// exist by then.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            this.OnFurnitureListChanged();
            Module<ClubModule>.Instance.SetupClubWidget(this);
        }

        protected override void OnEnd()
        {
            Module<ClubModule>.Instance.ShutdownClubWidget(this);
            base.OnEnd();
        }

        /// <summary>
        /// Exceptions from unregistering or unsubscribing are logged with Debug.LogException and
        /// not rethrown; base release has already run.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            try
            {
                Module<ClubModule>.Instance.UnregisterClubWidget(this);
                if (this.organization != null)
                {
                    var room = this.organization?.MapFacility?.Room;
                    if (room != null)
                    {
                        room.OnFurnitureListChanged -= this.OnFurnitureListChanged;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
        {
            base.GetInspectorWidgetProviders(inspectorWidgetProviders);
            // Each provider binds its created UI to this widget through SetData when it is
            // created.
            inspectorWidgetProviders.Add(new InspectorWidgetProvider<ClubWidgetUIV2>(0)
            {
                OnCreated = t => t.SetData(this),
            });

            inspectorWidgetProviders.Add(new InspectorWidgetProvider<RecommendDataWidget>(2)
            {
                OnCreated = t => t.SetData(this),
            });
        }

        /// <summary>
        /// Returns when the organization is null or destroyed, using Unity's bool conversion.
        /// Otherwise it refills trainSlots and adds every room furniture that ClubModule maps to
        /// one of this club's courts. Courts are never dropped here; dropping goes through
        /// RemoveCourt.
        /// </summary>
        private void OnFurnitureListChanged()
        {
            if (!this.organization)
            {
                return;
            }

            this.trainSlots ??= new List<InteractiveSlot>();
            this.trainSlots.Clear();
            foreach (var item in this.organization.MapFacility.Room.FurnitureInstances)
            {
                //加载训练位置
                foreach (var slot in item.interactiveSlot)
                {
                    if (this.TrainInteractiveSlotType.Contains(slot.Type.InteractiveSlotTypeID))
                    {
                        this.trainSlots.Add(slot);
                    }
                }

                //加载球场
                if (Module<ClubModule>.Instance.TryGetClubCourtByFurnitureId(this.club.Id, item.InstanceId,
                        out var court))
                {
                    this.AddCourt(court);
                }
            }
        }

        /// <summary>
        /// 增加球场
        /// </summary>
        /// <param name="court"></param>
        public void AddCourt(IClubTrainCourt court)
        {
            // Null courts and courts without furniture are ignored. The Contains check stops
            // duplicates and a repeated InitClub, but the slot refresh, max update and
            // notifications still run for a court already held.
            if (court == null) return;
            if (court.CurrentFurniture == null) return;
            if (!this.courts.Contains(court))
            {
                this.courts.Add(court);
                court.InitClub(this.club);
            }

            this.memberJobslot.OnFurnitureListChanged();

            // Example: cached score 40 and new court 55 make the new court the max; equal scores
            // keep the cached one.
            if (this.MaxPowerCourt == null || this.MaxPowerCourt.Teams[0].GetScore() < court.Teams[0].GetScore())
            {
                this.MaxPowerCourt = court;
            }

            this.onCourtsChanged?.Invoke();
            if (this.organization && this.organization.MapFacility != null)
            {
                this.organization.MapFacility.NotifyFacilityLvChanged();
            }
        }

        /// <summary>
        /// Reads the courts of the passed widget but writes this widget's cache, comparing with
        /// GetScoreV2. Strict &gt; keeps the first of tied courts, and an empty list leaves the
        /// cache null.
        /// </summary>
        public void RefreshCourtScores(ClubWidget club)
        {
            this.MaxPowerCourt = null;
            if (club.courts.Count <= 0) return;
            var maxc = club.courts[0];
            for (int i = 1; i < club.courts.Count; i++)
            {
                if (club.courts[i].Teams[0].GetScoreV2() > maxc.Teams[0].GetScoreV2())
                {
                    maxc = club.courts[i];
                }
            }

            this.MaxPowerCourt = maxc;
        }

        /// <summary>
        /// Acts only if the court was actually held. Clearing the cache lets totalPower fall back
        /// to the first remaining court.
        /// </summary>
        public void RemoveCourt(IClubTrainCourt court)
        {
            if (court == null) return;
            if (this.courts.Remove(court))
            {
                if (this.MaxPowerCourt == court) this.MaxPowerCourt = null;
                this.memberJobslot.OnFurnitureListChanged();
                this.onCourtsChanged?.Invoke();

                if (this.organization && this.organization.MapFacility != null)
                {
                    this.organization.MapFacility.NotifyFacilityLvChanged();
                }
            }
        }


        /// <summary>
        /// Raised by AddCourt and by a RemoveCourt that succeeds.
        /// </summary>
        [NonSerialized] public System.Action onCourtsChanged;

        /// <summary>
        /// A null PO sets all three auto flags true and starts empty training data. Otherwise flags
        /// and data apply at once, but courts are restored on the next frame through TimerManager,
        /// so they are absent when LoadPO returns.
        /// </summary>
        public void LoadPO(ClubWidgetPO clubWidgetPO)
        {
            if (clubWidgetPO != null)
            {
                this.AutoRecruit = clubWidgetPO.AutoRecruit;
                this.AutoFillPoint = clubWidgetPO.AutoFillPoint;
                this.AutoSelectCaptain = clubWidgetPO.AutoSelectCaptain;
                this.furnitureTrainingData = clubWidgetPO.FurnitureTrainingDatas;
                Singleton<TimerManager>.Instance.AddNextFrameCall(() =>
                {
                    // External-site courts are re-added first. A court also listed in ClubCourts
                    // is not duplicated, because AddCourt skips courts already held.
                    foreach (long item in clubWidgetPO.ExternalSiteFurniture)
                    {
                        if (Module<ClubModule>.Instance.TryGetClubCourtByFurnitureId(this.club.Id, item,
                                out var court))
                        {
                            this.AddCourt(court);
                        }
                    }

                    //加载球场
                    foreach (var courtPO in clubWidgetPO.ClubCourts)
                    {
                        if (Module<ClubModule>.Instance.TryGetClubCourtByFurnitureId(this.club.Id, courtPO.FurnitureId,
                                out var court))
                        {
                            this.AddCourt(court);
                            if (Module<ClubModule>.Instance.TryGetStrategyCategoryRuntime(courtPO.StrategyCategoryID,
                                    out var strategyCategoryRuntime))
                            {
                                court.SetStrategyCategoryRuntime(strategyCategoryRuntime);
                            }

                            //加载球队
                            if (courtPO.Teams?.Length == court.Teams.Length && court.Teams.Length > 0)
                            {
                                for (int i = 0; i < court.Teams.Length; i++)
                                {
                                    if (court.Teams.TryGetValue(i, out var team))
                                        team.LoadPO(courtPO.Teams[i]);
                                }
                            }
                        }
                    }
                });
            }
            else
            {
                this.AutoRecruit = true;
                this.AutoFillPoint = true;
                this.AutoSelectCaptain = true;
                this.furnitureTrainingData = new List<FurnitureTrainingPO>();
            }
        }

        /// <summary>
        /// IsExternal is true when the court's furniture is not in a room of this organization. The
        /// training data reflects whatever SaveFurniturPO last wrote or LoadPO loaded.
        /// </summary>
        public ClubWidgetPO SavePO()
        {
            ClubWidgetPO clubWidgetPO = new ClubWidgetPO();
            clubWidgetPO.OrganizationId = this.organization.Id;
            clubWidgetPO.AutoRecruit = this.AutoRecruit;
            clubWidgetPO.AutoFillPoint = this.AutoFillPoint;
            clubWidgetPO.AutoSelectCaptain = this.AutoSelectCaptain;
            clubWidgetPO.FurnitureTrainingDatas = this.furnitureTrainingData;
            // The pooled list is copied by ToArray before the scope disposes at method end, so the
            // PO never keeps the pooled list.
            using var collectionScope = CollectionPool.GetCollectionScope<List<ClubCourtPO>>(out var list);
            foreach (IClubTrainCourt court in this.courts)
            {
                if (court != null)
                {
                    long id = court.CurrentFurniture.InstanceId;
                    list.Add(new ClubCourtPO()
                    {
                        FurnitureId = id,
                        IsExternal =
                            !((court?.CurrentFurniture?.Owner as Room)?.facility?.organization is Organization
                            {
                            } o &&
                            this.organization == o),
                        StrategyCategoryID = court.StrategyCategoryRuntime.Id,
                        Teams = court.Teams.Select(t =>
                        {
                            TeamPO teamPO = new TeamPO();
                            t.SavePO(teamPO);
                            return teamPO;
                        }).ToArray()
                    });
                }
            }

            clubWidgetPO.ClubCourts = list.ToArray();

            return clubWidgetPO;
        }

        /// <summary>
        /// Only members with a training slot are saved. SlotIndex is the slot's position in its
        /// furniture's slot list, or -1 when that list is null.
        /// </summary>
        public void SaveFurniturPO()
        {
            this.furnitureTrainingData.Clear();
            foreach (var item in this.memberDict.Values)
            {
                if (item.slot)
                {
                    var furniture = item.slot.OwnerFurniture;
                    this.furnitureTrainingData.Add(new FurnitureTrainingPO()
                    {
                        CharacterId = item.Student.CharacterEntity.Id,
                        FurnitureID = furniture.InstanceId,
                        SlotIndex = furniture.interactiveSlot?.IndexOf(item.slot) ?? -1
                    });
                }
            }
        }

        /// <summary>
        /// Skips entries whose furniture is not in this organization's room, whose slot index is
        /// out of range, whose character is not a Student, or whose student is not in memberDict.
        /// Members must already be registered for anything to apply.
        /// </summary>
        public void ApplyFurniturePO()
        {
            foreach (var po in this.furnitureTrainingData)
            {
                var furniture = Module<MapModule>.Instance.MapFurnitureSubModule.GetFurnitureByInstanceId(po.FurnitureID);
                if (furniture?.Owner == this.organization.MapFacility.Room &&
                    furniture.interactiveSlot != null &&
                    furniture.interactiveSlot.TryGetValue(
                        po.SlotIndex,
                        out var slot))
                {
                    var student = Module<CharacterModule>.Instance.GetCharacterEntity(po.CharacterId)?.Job as Student;
                    if (student != null)
                    {
                        if (this.memberDict.TryGetValue(student, out var member))
                        {
                            member.SetTrainingSlot(slot);
                        }
                    }
                }
            }
        }

        public Property<float> TrainEffectAddition { get; set; }

        public Property<float> TeacherSlotEffectAddition { get; set; }

        /// <summary>
        /// First throws when no teacher slot or no regulator slot exists. The coach slot name is
        /// the category text plus a localized suffix. The captain and member slots both feed
        /// AddMember and RemoveMember. The coach offer condition accepts only teachers whose
        /// category matches the club's base property. club.InitJobSlot runs last, after the slots
        /// are wired.
        /// </summary>
        void InitJobSlots()
        {
            this.memberDict.Clear();
            this.coachJobSlot = this.organization.JobSlotDict.Values.First((j) =>
                j.SuitableGroupType == SuitableGroupType.Teachers) as SingleJobSlot;
            this.coachJobSlot.JobSlotNameI18n =
                new I18nText(TextTable.CategoryTypeText(CurrencyExtensions.BasePropertyToCagegory(
                        this.club.ClubConfig.basePropertyType))
                    + Framework.I18nMgr.GetText("指导员"));

            //队长
            this.captainJobSlot = this.organization.JobSlotDict.Values.First((j) => j.isRegulator == true) as
                SingleJobSlot;

            //成员队员
            this.memberJobslot =
                CollectionUtility.FirstTWithGC<MutiplyJobSlot>(this.organization.JobSlotDict.Values);


            this.captainJobSlot.OnAddCharacter += this.AddMember;
            this.captainJobSlot.OnFireCharacter += this.RemoveMember;
            this.memberJobslot.OnAddCharacter += this.AddMember;
            this.memberJobslot.OnFireCharacter += this.RemoveMember;

            this.coachJobSlot.offerCondition.StaticCondition = new CharacterConditionGroup()
            {
                characterCondition = new CharacterCondition[1]
                {
                    new TeacherCategoryCondition()
                    {
                        category = CurrencyExtensions.BasePropertyToCagegory(this.club.ClubConfig.basePropertyType)
                    }
                },
            };

            this.organization.MapFacility.GetExternalSlotCount += this.GetExternalCount;

            this.club.InitJobSlot();
        }

        /// <summary>
        /// Adds ClubMemberCount for each court not in this organization's own room; for a
        /// CustomClub every court counts. Example: an own court of 5 and an external court of 3 add
        /// 3, or 8 for a CustomClub.
        /// </summary>
        private void GetExternalCount(bool checkIsFull, ref int count)
        {
            foreach (var court in this.courts)
            {
                if (court == null)
                {
                    continue;
                }

                if (court.CurrentFurniture?.Owner is Room
                        {
                            facility: {
                                organization: Organization
                                    {
                                    } o
                            }
                        } &&
                    o == this.organization &&
                    !(this.club is CustomClub))
                {
                    continue;
                }

                count += court.Config.ClubMemberCount;
            }
        }

        /// <summary>
        /// A student already tied to this widget is skipped, so a second slot event does not
        /// replace its ClubMember. The break leaves only the innermost loop, so when several courts
        /// list the student, the last one wins as the strategy court.
        /// </summary>
        void AddMember(CharacterEntity member)
        {
            if (member.CharacterInfo.Job is not Student student) return;
            if (student.ClubWidget == this) return;

            student.ClubWidget = this;
            //效果设置
            var item = this.memberDict[student] = new ClubMember(student, this);
            foreach (var court in this.courts)
            {
                if (court.Teams != null)
                    foreach (var team in court.Teams)
                    {
                        if (team.students != null)
                            foreach (var prograss in team.students)
                            {
                                if (prograss == student)
                                {
                                    item.SetStrategyCourt(court);
                                    break;
                                }
                            }
                    }
            }
        }

        /// <summary>
        /// Removes the entry and clears the student's ClubWidget whichever widget it pointed to.
        /// </summary>
        void RemoveMember(CharacterEntity member)
        {
            if (member.CharacterInfo.Job is not Student student) return;
            this.memberDict.Remove(student);
            student.ClubWidget = null;
        }


        /// <summary>
        /// 自动加入
        /// </summary>
        private string memberAddText;
        private CommonMessageBox memberAddTempBox;


        /// <summary>
        /// While the last message box still exists, each new name is appended to it; once it is
        /// gone, the next join starts a fresh box and name list.
        /// </summary>
        public void AutoJoin(CharacterEntity member)
        {
            this.memberJobslot.SetupCharacter(member);
            if (this.memberAddTempBox)
            {
                this.memberAddText += "，" + member.CharacterInfo.CharacterName;
            }
            else
            {
                this.memberAddText = member.CharacterInfo.CharacterName;
                this.memberAddTempBox = CommonMessageBox.NewSoftMessageBoxV2(this.organization.GetName(), null,
                    Icon: this.organization.GetIcon(false));
            }

            string text = Framework.I18nMgr.GetFormartText("key人加入社团", "{0}加入了{1}。", this.memberAddText,
                this.organization.GetName());
            this.memberAddTempBox.InfoMessage.text = text;
        }

        /// <summary>
        /// Result = (talent + coach curve + court ability effect + (efficiency - 1) + additions) ×
        /// trainpowerRate. Example: 0.2 + 0.3 + 0.1 + (1.1 - 1) = 0.7, and with a rate of 2 the
        /// result is 1.4. An efficiency of 1 adds nothing.
        /// </summary>
        public float GetAbilityEffect(ClubMember member, float effectValue)
        {
            float baseeffCt = 0;
            if (member != null)
                baseeffCt = member.talent;

            var teacherkeyEffCt = this.coachItem;
            var buildingEffCt = member.StrategyCourt.Config.AbilityTrainEffect;
            var orgEffCt = this.organization.efficiency;
            var finalValue = baseeffCt + teacherkeyEffCt + buildingEffCt + (orgEffCt - 1) +
                             0;
            if (this.TrainEffectAddition != null)
                finalValue += this.TrainEffectAddition.Value;
            if (this.TeacherSlotEffectAddition != null)
                finalValue += this.TeacherSlotEffectAddition.Value;

            finalValue *= Module<ClubModule>.Instance.config.trainpowerRate;

            return finalValue;
        }
    }
}
