/*
 * Wraps one character's data record as the live in-game unit, tying it to position tracking,
 * visibility, the bag of carried items, behaviours, satisfaction and the day cycle. Position and
 * visibility changes are pushed into the character module's octree, but only when the visible
 * state or the grid cell actually changes. Behaviours sit in a list sorted by priority: only the
 * front entry is updated each tick, the rest are kept paused, and ended instances go back to the
 * behaviour submodule's pool. Satisfaction modifiers live on the character record; this class
 * counts down their durations, picks the icons shown above the character and moves the
 * satisfaction value toward its surplus target. Within a day, WakeUp, the per-frame update methods
 * and Sleep are expected to be called in that order, and the isSleep flag guards wake and sleep so
 * that repeated calls do nothing unless forced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Cinemachine;
using EventCircle;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using ProjectSchoolNs.DisasterNs.FireNs;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.InteractiveNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.AI;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace Zennerix.CharacterSystem
{
    /// <summary>
    /// Most per-character state lives on the wrapped Character record, reached through
    /// characterInfo; this class holds the runtime-only parts such as position, rotation,
    /// visibility, icons and the behaviour queue.
    /// </summary>
    public class CharacterEntity : I_Unit, I_FollowableTarget, IDestroyable, I_Fireable, ICharacterCommandExecutor, ICommandProvider, I_DisplayableItem, IVisible, I_Mover, IBoundableTarget, I_Selecteable, I_SelectableOctreeAgent,IDebuggableSelectable, IHasFollowableProxy
    {
        [field: NonSerialized]
        public bool IsGoOut { get; set; } = false;

        [field: NonSerialized]
        public bool WantToGoHome { get; set; } = false;

        [field: NonSerialized]
        public bool IsInDispatch { get; set; } = false;

        [field: NonSerialized]
        public bool IsAttendance { get; set; } = false;

        /// <summary>
        /// A character counts as in school only while attendance is registered and it is not out on
        /// dispatch.
        /// </summary>
        public bool IsInSchool
        {
            get
            {
                return IsAttendance && !IsInDispatch;
            }
        }

        /// <summary>
        /// This starts at 1, but the constructor replaces it with a random factor between 0.9 and
        /// 1.1 so that characters do not all move at the same speed.
        /// </summary>
        [field: NonSerialized]
        public FrameworkNs.Property<float> MoveSpeedFactor { get; set; } = new FrameworkNs.Property<float>()
        {
            RawValue = 1f,
        };

        [NonSerialized]
        public float animationSpeed = 1;

        public bool IgnoreBehaviour { get; set; } = false;

        [NonSerialized]
        public List<CharacterBehaviourInstance> characterBehaviourGroup = new List<CharacterBehaviourInstance>(8);

        /// <summary>
        /// The list is kept sorted by BehaviourSort, so index 0 holds the running behaviour; this
        /// returns null when the list is empty.
        /// </summary>
        public CharacterBehaviourInstance currentBehaviour
        {
            get
            {
                if (characterBehaviourGroup == null ||
                    characterBehaviourGroup.Count <= 0)
                    return null;

                return characterBehaviourGroup[0];
            }
        }

        private bool m_isLogicPause;
        /// <summary>
        /// Pausing or resuming only touches the front behaviour, because BehaviourSort and
        /// UpdateBehaviour already keep every other entry paused.
        /// </summary>
        public bool isLogicPause
        {
            get => m_isLogicPause;
            set
            {
                m_isLogicPause = value;
                if (value)
                {
                    if (characterBehaviourGroup.Count > 0)
                        characterBehaviourGroup[0].Pause();
                }
                else
                {
                    if (characterBehaviourGroup.Count > 0)
                        characterBehaviourGroup[0].Resume();
                }
            }
        }

        /// <summary>
        /// Modifiers in this list are ignored by SetSatisfactionMdify and AddSatisfactionMdify, so
        /// an immune character never receives them.
        /// </summary>
        [NonSerialized]
        public List<SatisfactionModifyerConfig> SatisfactionImmuneList = new();

        [NonSerialized]
        public CharacterHosting Hosting;

        private ProjectSchoolNs.CharacterNs.Character characterInfo;

        [NonSerialized]
        public List<GameItemInstance> BagItem = new();

        [NonSerialized]
        public List<GameItemInstance> OwnerItem = new();


        private Vector3 pos;

        private float rotY;

        [NonSerialized]
        public bool isDestroy;

        /// <summary>
        /// A character starts out asleep, so the first WakeUp call passes its guard without needing
        /// force.
        /// </summary>
        private bool isSleep = true;

        [NonSerialized]
        private AnimationStateController characterAnimationController;

        /// <summary>
        /// Maps each active satisfaction modifier id to the icon it should show.
        /// UpdateSatisfactionModifier fills it, and UpdateSatisfactionIcon cycles through its
        /// entries.
        /// </summary>
        public Dictionary<long, Guid> SatisfactionIconDic = new Dictionary<long, Guid>();

        //某角色的当前状态
        public SceneIconElementGroup SatisfactionIcon = null;

        public AnimationMode animationMode;
        public int animationID;
        public float animationStarttime;
        public int animationStaticKey;
        public int TempKey;
        public EventCircleInstanceV2 currentEventCircle;

        /// <summary>
        /// Holds one lazily created usage counter per service id, read and created through the two
        /// service-usage methods further down.
        /// </summary>
        private readonly Dictionary<long, Property<int>> serviceUsage = new();

        private float curAnimationTime; //动画位置断点备忘，因为轮询的效率和时间更新时间跨度导致的bug

        /// <summary>
        /// In AutoUpdate mode each read samples the current clock and stores it: unscaled time when
        /// isDio is set, scaled time otherwise. In ManualUpdate mode the stored breakpoint is
        /// returned unchanged, so the animation stays where the setter last put it.
        /// </summary>
        public float CurAnimationTime
        {
            get
            {
                switch (animationMode)
                {
                    case AnimationMode.AutoUpdate:
                        {
                            return curAnimationTime = isDio ? Time.unscaledTime : Time.time;
                        }
                    case AnimationMode.ManualUpdate:
                    {
                        return curAnimationTime;
                    }
                }

                return curAnimationTime;
            }

            set { curAnimationTime = value; }
        }
        
        /// <summary>
        /// The animation controller is built before characterInfo.Setup(this) runs, so anything
        /// Setup reaches through this entity already has its controller available.
        /// </summary>
        public CharacterEntity(ProjectSchoolNs.CharacterNs.Character characterInfo)
        {
            MoveSpeedFactor.RawValue = UnityEngine.Random.Range(0.9f, 1.1f);
            
            this.characterInfo = characterInfo;
            characterAnimationController = new AnimationStateController(this);

            characterInfo.Setup(this);
        }

        public Action<IInteractable> OnStartInteractive;

        public Action<IInteractable> OnEndInteractive;

        /// <summary>
        /// In Unity a mask of -1 sets every bit, which means all navmesh areas.
        /// </summary>
        public const int NavmeshAreaMask = -1;

        private bool isInitVisable;

        private static List<Guid> removedata;
        
        /// <summary>
        /// 让角色可见状态
        /// </summary>
        /// <param name="isVisable"></param>
        public void SetVisable(bool isVisable)
        {
            // The change flag makes repeated calls with the same value cheap. Becoming visible
            // registers the character in the octree at its current grid cell, and becoming hidden
            // removes it.
            var change = !(IsVisible == isVisable);
            IsVisible = isVisable;

            if (characterMark != null)
            {
                characterMark.visable = isVisable;
            }

            if (isVisable)
            {
                // The first call that makes the character visible always registers it, even when
                // IsVisible was already true, because isInitVisable is still false at that point.
                if (isInitVisable && !change) return;

                isInitVisable = true;

                var gridPos = TiledMapTransfrom.WorldPosToGridPosToInt3(pos);
                FrameworkNs.Module<CharacterModule>.Instance.UpdateCharacterOcTree(gridPos, this);
            }
            else
            {
                // Removal only happens on a real transition, so hiding an already hidden character
                // does not touch the octree.
                if(change)
                    FrameworkNs.Module<CharacterModule>.Instance.RemoveCharacterToOcTree(this);
            }
        }

        /// <summary>
        /// Both grid cells are worked out before the position is stored, so they can be compared
        /// and the octree updated only when the cell changes.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            var previousPos = TiledMapTransfrom.WorldPosToGridPosToInt3(this.pos);
            var currentPos = TiledMapTransfrom.WorldPosToGridPosToInt3(pos);

            // A NaN coordinate is logged and the octree update is skipped, but the position is
            // still assigned below.
            if (float.IsNaN(pos.x) || float.IsNaN(pos.y) || float.IsNaN(pos.z))
            {
                Debug.LogError("设置坐标Nan！");
            }
            else if (IsVisible)
            {
                // Moving within a single grid cell leaves the octree untouched. Only hidden
                // characters stay out of it, which matches SetVisable removing them.
                if (!previousPos.Equals(currentPos))
                {
                    FrameworkNs.Module<CharacterModule>.Instance.UpdateCharacterOcTree(currentPos, this);
                }
            }

            this.pos = pos;
        }

        public void SetRotation(float Rot)
        {
            this.rotY = Rot;
        }

        public long Id { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => characterInfo.Id; }


        public string Name { get => this.characterInfo?.CharacterName; }

        /// <summary>
        /// The item instance is created at the origin and then attached to this character. It is
        /// attached by bone part when holdStyle is -1, and by the given hold style index otherwise.
        /// </summary>
        public GameItemInstance AddBagItem(GameItem item, bool IsVisable = false,
            CharacterBonePart part = CharacterBonePart.RightHand, int holdStyle = -1)
        {
            GameItemInstance newItem = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(item, Vector3.zero, 0f, false);

            if (holdStyle == -1)
            {
                newItem.AttchCharacter(this, part);
            }
            else
                newItem.AttchCharacter(this, holdStyle);

            BagItem.Add(newItem);
            newItem.isVisable = IsVisable;
            return newItem;
        }

        /// <summary>
        /// Attaching an existing instance also resets its hold transform to zero offset, zero
        /// rotation and unit scale on the chosen bone when no hold style is given.
        /// </summary>
        public void AddBagItem(GameItemInstance item, bool IsVisable = false, CharacterBonePart part = CharacterBonePart.RightHand,
            int holdStyle = -1, bool setOwner = false)
        {
            if (holdStyle == -1)
            {
                item.AttchCharacter(this);
                item.SetHoldStyle(part, Vector3.zero, Vector3.zero, Vector3.one);
            }
            else
                item.AttchCharacter(this, holdStyle);

            item.isVisable = IsVisable;
            // A duplicate check keeps the bag from listing the same instance twice when it is
            // re-attached.
            if (BagItem.Contains(item) == false)
            {
                BagItem.Add(item);   
            }

            if (setOwner)
            {
                item.ownerCharacter = this;
            }
        }

        /// <summary>
        /// The item is always detached first. It is then either dropped on the ground near the
        /// character or removed from the game item module completely, and in both cases it leaves
        /// the bag.
        /// </summary>
        public void RemoveBagItem(GameItemInstance item, bool putOnGrond = false)
        {
            if (item == null)
                return;

            item.DeattchAll();

            if (putOnGrond)
            {
                // The drop point is a random offset of up to 1 unit on x and z, snapped to the
                // navmesh within a 2-unit radius using all areas.
                FrameworkNs.Module<MapModule>.Instance.NavMeshSubModule.SamplePosition(Position + new Vector3(Random.Range(-1f, 1f), 0,
                        Random.Range(-1f, 1f)),
                    out var randomPos, 2, -1);
                item.position = randomPos;
            }
            else
                FrameworkNs.Module<GameItemModule>.Instance.RemoveGameItem(item);

            BagItem.Remove(item);
        }

        /// <summary>
        /// Matching is done by template, so this removes instances of one item type. It removes
        /// every match when removeAll is set, and only the first match in bag order otherwise.
        /// </summary>
        public void RemoveBagItem(GameItem item, bool removeAll, bool putOnGrond)
        {
            // FindAll returns a separate list, which lets the loop below remove entries from
            // BagItem while it iterates.
            var removeItem = BagItem.FindAll(c => c.template == item);
            if (removeItem == null || removeItem.Count == 0)
                return;

            if (removeAll)
            {
                foreach (var c in removeItem)
                {
                    c.DeattchAll();
                    if (putOnGrond)
                    {
                        FrameworkNs.Module<MapModule>.Instance.NavMeshSubModule.SamplePosition(Position + new Vector3(Random.Range(-1f, 1f), 0,
                                Random.Range(-1f, 1f)),
                            out var randomPos, 2, -1);
                        c.position = randomPos;
                    }
                    else
                        FrameworkNs.Module<GameItemModule>.Instance.RemoveGameItem(c);

                    BagItem.Remove(c);
                }
            }
            else
            {
                // Only one instance is removed here, the one that appears first in the bag.
                removeItem[0].DeattchAll();

                if (putOnGrond)
                {
                    FrameworkNs.Module<MapModule>.Instance.NavMeshSubModule.SamplePosition(Position + new Vector3(Random.Range(-1f, 1f), 0,
                            Random.Range(-1f, 1f)),
                        out var randomPos, 2, -1);
                    removeItem[0].position = randomPos;
                }
                else
                    FrameworkNs.Module<GameItemModule>.Instance.RemoveGameItem(removeItem[0]);

                BagItem.Remove(removeItem[0]);
            }
        }

        /// <summary>
        /// Each carried instance is removed from the game item module. The bag field is then
        /// pointed at a fresh list rather than cleared, so the foreach above never sees the list
        /// change while it runs.
        /// </summary>
        public void ClearBagItem()
        {
            foreach (var c in BagItem)
            {
                FrameworkNs.Module<GameItemModule>.Instance.RemoveGameItem(c);
            }

            BagItem = new List<GameItemInstance>();
        }

        /// <summary>
        /// An attending character keeps its attendance flags: its behaviours are cleared and it is
        /// moved to gate 0. Any other character is hidden, stripped of its behaviours and has its
        /// day flags, pause state and sleep flag reset.
        /// </summary>
        public void ReturnToAttendance()
        {
            if (IsAttendance)
            {
                ClearAllBehaviour();
                SetPosition(FrameworkNs.Module<MapModule>.Instance.MaplandSubModule.GetGatePosition(0));
            }
            else
            {
                this.SetVisable(false);
                ClearAllBehaviour();
                this.isSleep = false;

                this.IsGoOut = false;
                this.WantToGoHome = false;
                this.IsAttendance = false;
                isLogicPause = false;
            }
        }

        /// <summary>
        /// Without force, a character that is already awake is left alone, so the day-start reset
        /// runs at most once per sleep.
        /// </summary>
        public void WakeUp(bool force = false)
        {
            if (!isSleep && !force) return;

            isSleep = false;

            ResetCharacterStateByDayStart();
        }

        /// <summary>
        /// Sleeping hides the character and runs the day-end reset before its behaviours are
        /// cleared.
        /// </summary>
        public void Sleep(bool force = false)
        {
            if (isSleep && !force) return;

            isSleep = true;

            SetVisable(false);
            ResetCharacterStateByDayEnd();
            ClearAllBehaviour();
        }

        public void ResetCharacterStateByDayEnd()
        {
            IsGoOut = false;
            WantToGoHome = false;

            if (IsAttendance)
                FrameworkNs.Module<CharacterModule>.Instance.AttendanceLogout(this);

            CharacterCustomPropertyOnDayEnd();
        }

        /// <summary>
        /// Attendance is logged out first, then logic is unpaused. Morning money and the day-start
        /// hooks of the custom properties run last.
        /// </summary>
        public void ResetCharacterStateByDayStart()
        {
            IsGoOut = false;
            WantToGoHome = false;

            if (IsAttendance)
                FrameworkNs.Module<CharacterModule>.Instance.AttendanceLogout(this);
            isLogicPause = false;

            SetMorningPhysical();
            CharacterCustomPropertyOnDayStart();
        }

        public void SetIsSleep(bool isSleep, bool force = false)
        {
            if (isSleep)
                // 睡觉
            {
                Sleep(force);
            }
            else
                // 起床
            {
                WakeUp(force);
            }
        }

        /// <summary>
        /// Only sets the flag, skipping the hiding, resets and behaviour clearing that Sleep and
        /// WakeUp perform.
        /// </summary>
        public void SetIsSleepOnlyValue(bool isSleep)
        {
            this.isSleep = isSleep;
        }


        private float satisfactionUpdateCoolDown;

        /// <summary>
        /// The icon only rotates every 0.2 seconds of accumulated time. For example, with dt of
        /// 0.05 the fourth call reaches 0.2, rotates the icon and resets the timer.
        /// </summary>
        public void UpdateSatisfaction(float dt)
        {
            satisfactionUpdateCoolDown += dt;

            if (satisfactionUpdateCoolDown >= 0.2f)
            {
                UpdateSatisfactionIcon();
                satisfactionUpdateCoolDown = 0;
            }
        }

        int SatisfactionIconIndex;

        /// <summary>
        /// Shows one icon for the active satisfaction modifiers and steps through them on each
        /// call, wrapping at the end. With three entries the index goes 1, 2, 0, 1 and so on. The
        /// icon group is closed once the dictionary is empty.
        /// </summary>
        void UpdateSatisfactionIcon()
        {
            if (SatisfactionIconDic.Count > 0)
            {
                SatisfactionIconIndex++;

                if (SatisfactionIconIndex >= SatisfactionIconDic.Count)
                {
                    SatisfactionIconIndex = 0;
                }

                if (SatisfactionIcon == null)
                {
                    var first = SatisfactionIconDic.First();
                    SatisfactionIcon =
                        SceneIconElementGroup.CreateSingleIcon(first.Value, this, null, Vector3.up * 1.5f);
                    SatisfactionIcon.layer = SceneIconLayer.SatisfactionIcon;
                    return;
                }
                else
                {
                    var iconid = SatisfactionIconDic.GetEnumerator();

                    // A dictionary enumerator starts before the first entry, so calling MoveNext
                    // index+1 times leaves Current on the entry at SatisfactionIconIndex.
                    for (int i = 0; i < SatisfactionIconIndex + 1; i++)
                    {
                        iconid.MoveNext();
                    }

                    SatisfactionIcon.Contents[0].elementGuid = iconid.Current.Value;
                }
            }
            else
            {
                if (SatisfactionIcon != null)
                {
                    SatisfactionIcon.Close();
                    SatisfactionIcon = null;
                }
            }
        }

        private float currentSatisfactionIconProgress;

        /// <summary>
        /// NPC jobs are skipped, so only other characters run the day-end hooks of their custom
        /// properties here.
        /// </summary>
        public void OnDayEnd()
        {
            if (Job is NPC) return;

            CharacterCustomPropertyOnDayEnd();
        }

        public CharacterBehaviour.CharacterStatus SpecialStatus = null;

        public Action onSpecialStatusChanged;

        /// <summary>
        /// A new status replaces the current one when there is none, when the new one is null
        /// (which clears the status), or when its priority is at least the current one's. For
        /// example, with a current priority of 3 a new status of priority 2 is ignored, while
        /// priority 3 replaces it.
        /// </summary>
        public void SetSpecialStatus(CharacterBehaviour.CharacterStatus newCharacterStatus)
        {
            // The old status is ended before the new one starts, and StartTime is stamped after
            // StartStatus using unscaled time.
            if (this.SpecialStatus == null || newCharacterStatus == null || newCharacterStatus.priority >= this.SpecialStatus.priority)
            {
                if (this.SpecialStatus != null)
                {
                    this.SpecialStatus.EndStatus();
                }

                this.SpecialStatus = newCharacterStatus;

                if (this.SpecialStatus != null)
                {
                    this.SpecialStatus.character = this;
                    this.SpecialStatus.StartStatus();
                    this.SpecialStatus.StartTime = Time.unscaledTime;
                }

                onSpecialStatusChanged?.Invoke();
            }
        }

        [NonSerialized]
        public bool isDio;
        [NonSerialized]
        public bool isInCamera;


        [NonSerialized]
        public string stateText;

        public SceneIconElementGroup characterMark { get; private set; }

        private SceneIconElementGroup sceneIcon;

        public class DefauleSatisFactionOverwrider
        {
            public int priority;
            public Func<ProjectSchoolNs.CharacterNs.Character, SatisfactionModifyerSelecter> satisfaction;
        }

        private List<DefauleSatisFactionOverwrider> DefauleSatisFactionOverwriders;

        //修改自身整个的满意度修正

        public void UpdateSatisfactionModifier(float deltaTime)
        {
            // Each tick counts down the modifier durations, refreshes their icons, applies or
            // removes the default modifier, and then moves satisfaction toward its surplus target
            // while checking the melancholy, dropout and resignation thresholds.
            Dictionary<long, (float, float)> dic;

            if (characterInfo is { satisfactionModifyer: { Count: > 0 } })
            {
                dic = characterInfo.satisfactionModifyer;

                // The keys are copied into a pooled list because the loop writes to and removes
                // from the same dictionary while it walks them.
                using var list = CollectionPool.GetCollectionScope<List<long>>(out var removeData);
                removeData.AddRange(dic.Keys);
                var hasBadFriends = false;
                foreach (var item in removeData)
                {
                    if (dic.TryGetValue(item, out var CoolTime))
                    {
                        // In each tuple, Item2 is the remaining duration and Item1 is the value
                        // passed to the config when looking up the modifier's effect and icon. A
                        // modifier is removed once its duration drops below zero.
                        CoolTime.Item2 -= deltaTime;

                        if (CoolTime.Item2 < 0)
                        {
                            RemoveSatisfactionModifyer(item);
                        }
                        else
                        {
                            dic[item] = CoolTime;

                            if (FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(item,  out var modifyerConfig))
                            {
                                if (modifyerConfig.GetmModifyValue(CoolTime.Item1) < 0)
                                {
                                    hasBadFriends = true;
                                }

                                var icon = modifyerConfig.GetmModifyIcon(CoolTime.Item1);
                                if (icon != Guid.Empty)
                                {
                                    if (CollectionExtensions.GetValueOrDefault(SatisfactionIconDic, item) != icon)
                                    {
                                        SatisfactionIconDic[item] = icon;
                                    }
                                }
                                else
                                {
                                    SatisfactionIconDic.Remove(item);
                                }
                            }
                        }
                    }
                }

                // The default modifier is applied with value 0 only while no active modifier has a
                // negative effect, and it is removed as soon as one does.
                if (!hasBadFriends)
                {
                    SetSatisfactionMdify(GetDefualtsatisfactionModifyer(), 0, null);
                }
                else
                {
                    RemoveSatisfactionModifyer(GetDefualtsatisfactionModifyer());
                }
            }

            {
                // Satisfaction moves toward SatisfactionSurplus, falling at 0.4 per second and
                // rising at 0.8 per second. For example, a value of 50 with a surplus of 20 and
                // deltaTime of 0.5 becomes 49.8.
                var currentSat = characterInfo.Satisfaction;

                if (characterInfo.SatisfactionSurplus < currentSat)
                {
                    currentSat = Mathf.MoveTowards(currentSat, characterInfo.SatisfactionSurplus, 0.4f * deltaTime);
                }
                else
                {
                    currentSat = Mathf.MoveTowards(currentSat, characterInfo.SatisfactionSurplus, 0.8f * deltaTime);
                }

                // The stored satisfaction is kept within the range -150 to 100.
                currentSat =
                    Mathf.Clamp(currentSat, -150f, 100f);

                characterInfo.Satisfaction = currentSat;

                // The difficulty factor scales every threshold below. With a proportion of 1,
                // melancholy starts at -100, student dropout at -120 and staff resignation at
                // -150.
                float proportion = FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset
                    .PersonnelRequirementDifficulty;

                var character = CharacterInfo.Job;
                // Melancholy is added for students and staff at or below the threshold and removed
                // otherwise. AddCharacterCustomProperty returns the existing property if there is
                // one, so calling this every tick does not stack it.
                if (currentSat <= -100f * proportion && character is Student or Staff)
                {
                    AddCharacterCustomProperty<MelancholyProperty>(CharacterCustomPropertyType.MelancholyProperty);
                }
                else
                {
                    RemoveCharacterCustomProperty(CharacterCustomPropertyType.MelancholyProperty);
                }

                // Live characters are excluded from dropout.
                if (currentSat <= -120f * proportion && CharacterInfo.Job is Student && !characterInfo.IsLiveCharacter)
                {
                    //角色开始退学
                    FrameworkNs.Module<CharacterModule>.Instance.StudentSubModule.DropOutStudent(this);
                }

                // The president, live characters and the current assistant never resign through
                // this path.
                if (currentSat <= -150 * proportion && CharacterInfo.Job is Staff &&
                    CharacterInfo.Job is not President &&
                    !CharacterInfo.IsLiveCharacter && this != FrameworkNs.Module<AssistantModule>.Instance.Assistant)
                {
                    //员工离职
                    FrameworkNs.Module<CharacterModule>.Instance.StaffSubModule.DropOutStaff(this);
                }

                // The anger icon uses the upper bound of the first configured satisfaction level's
                // range. It is created once while the surplus sits below that bound and closed
                // when the surplus rises back above it.
                var min = ResourcesLoader.schoolLoopConfig.SatisfactionLevel[0].satisfactionRange;
                if (characterInfo.SatisfactionSurplus < min.y)
                {
                    if (sceneIcon == null)
                        sceneIcon =
                            SceneIconElementGroup.CreateSingleIcon("愤怒", this, null, new Vector3(0, 0.5f), -1, true);
                }
                else
                {
                    if (sceneIcon != null)
                    {
                        sceneIcon.Close();
                        sceneIcon = null;
                    }
                }
            }
        }

        private SatisfactionModifyerConfig GetDefualtsatisfactionModifyer()
        {
            // The overriders are sorted in ascending priority, so the entry with the smallest
            // priority number supplies the default modifier. The module's default config is used
            // when the list is null or empty.
            if (DefauleSatisFactionOverwriders != null && DefauleSatisFactionOverwriders.Count != 0)
            {
                // 对所有的数据进行排序，以优先级
                DefauleSatisFactionOverwriders.Sort((a, b) =>
                {
                    if (a.priority > b.priority)
                        return 1;
                    else
                        return -1;
                });

                // 选择
                return DefauleSatisFactionOverwriders[0].satisfaction.Invoke(CharacterInfo).satisfactionModifyer;
            }

            return FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.DefaultSatisfactionModifyerConfig;
        }

        [NonSerialized]
        public int SelectCount;
        [NonSerialized]
        public bool isMark;

        /// <summary>
        /// Sets the day's starting money. Students draw it from their family circumstance's pocket
        /// money range, while other jobs get a fixed amount by family type, for example 800 for
        /// Normal. A character with no job keeps its current money.
        /// </summary>
        public void SetMorningPhysical()
        {
            var job = CharacterInfo.Job;

            if (job is Student student)
            {
                var source = student.studentSource;
                characterInfo.Money = CydaLin.Kit.RandomVector2IntEndInclusive(source.familyCircumstance.pocketMoney);
            }
            else if (job is not null)
            {
                switch (characterInfo.FamilyCircumstancesType)
                {
                    case FamilyCircumstancesType.SuperPoor:
                        this.characterInfo.Money = 200;
                        break;

                    case FamilyCircumstancesType.Poor:
                        this.characterInfo.Money = 300;
                        break;

                    case FamilyCircumstancesType.Normal:
                        this.characterInfo.Money = 800;
                        break;

                    case FamilyCircumstancesType.Rich:
                        this.characterInfo.Money = 2000;
                        break;

                    case FamilyCircumstancesType.SuperRich:
                        this.characterInfo.Money = 2500;
                        break;
                    default:
                        this.characterInfo.Money = 0;
                        break;
                }
            }
        }

        bool isUnderGround;
        bool isInElevator;

        /// <summary>
        /// Visibility is recomputed from two independent conditions each tick: being below y = -2,
        /// and standing in an elevator cell. Each one calls SetVisable only when its own state
        /// flips.
        /// </summary>
        public void UpdateVisible()
        {
            var lastUnderGround = isUnderGround;
            isUnderGround = pos.y < -2.0f;
            if (lastUnderGround != isUnderGround)
            {
                SetVisable(!isUnderGround);
            }

            // Half a cell is added on x and z before converting, so the elevator lookup uses the
            // cell that contains the character rather than a rounded corner.
            var currentPos = (GridPositionV3 + new Vector3(0.5f, 0, 0.5f)).ToInt3();
            var lastInElevator = isInElevator;
            isInElevator = FrameworkNs.Module<MapModule>.Instance.NavMeshSubModule.elevatorDict
                .TryGetValue(currentPos, out _);

            if (lastInElevator != isInElevator)
            {
                this.SetVisable(!isInElevator);
                if (lastInElevator)
                {
                    // When the character leaves an elevator it is snapped back onto the navmesh so
                    // that it resumes walking from a valid point.
                    SnapToNavmesh();
                }
            }
        }

        public float LastUpdateTime;

        /// <summary>
        /// Visibility is updated even when logic is paused, but nothing after the pause check runs
        /// while paused.
        /// </summary>
        public void UpdateBehaviour(float dt, float unscaleDt)
        {
            this.UpdateVisible();

            if (isLogicPause)
                return;

            // Every behaviour gets the frame's time deltas and recomputes its priority, including
            // the paused ones, so BehaviourSort can promote a waiting behaviour.
            foreach (var behaviour in characterBehaviourGroup)
            {
                behaviour.DeltaTime = dt;
                behaviour.UnscaleDeltaTime = unscaleDt;
                behaviour.UpdatePriority();
            }

            // Only the front behaviour runs; all the others are paused again every tick.
            if (characterBehaviourGroup.Count > 0)
            {
                for (int i = 1; i < characterBehaviourGroup.Count; i++)
                {
                    characterBehaviourGroup[i].Pause();
                }

                var behaviour = characterBehaviourGroup[0];

                if (behaviour.State != BehaviourState.End)
                    behaviour.Update();

                // While the front behaviour is still running, the method returns here, so the
                // periodic re-sort below only advances on ticks that reach it.
                if (behaviour.State != BehaviourState.End)
                    return;

                // A finished front behaviour is returned to the pool, and the list is re-sorted so
                // the next highest priority entry takes over.
                if (characterBehaviourGroup.Remove(behaviour))
                {
                    FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.ReturnBehaviour(behaviour);
                    BehaviourSort();
                }
            }
            else
            {
                // With an empty queue, the job's configured idle behaviour is added so the
                // character always has something to do.
                if (Job != null)
                {
                    if (FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetJobBehaviourConfig(Job.JobType, out var config))
                    {
                        //为玩家增加默认行为
                        AddBehaviourGroupById(config.IdleBehaviourId);
                    }
                }
            }


            // Runs a BehaviourSort once 2 unscaled seconds have built up since the last sort.
            // BehaviourSort resets the counter itself.
            BehaviourShortCoolDown += Time.unscaledDeltaTime;
            if (BehaviourShortCoolDown >= 2)
            {
                BehaviourSort();
            }
        }

        float BehaviourShortCoolDown = 0;

        /// <summary>
        /// A schedule override from the organization module takes precedence over the job's base
        /// schedule. Every block active at the current day time is queued as a behaviour, with the
        /// block's float used as its priority.
        /// </summary>
        public void GetBaseSchedule()
        {
            using var valueTuples = CollectionPool.GetCollectionScope<List<(CharacterBehaviour.CharacterBehaviourGroupV2, float)>>(out var result);
                
            var scheduleIns = FrameworkNs.Module<OrganizationModule>.Instance.ScheduleOverWrider;
            scheduleIns ??= characterInfo.Job?.BaseSchedule;

            if (scheduleIns == null)
                return;

            //从创建行为表中获取行为
            scheduleIns.GetCurrentBlock(result, FrameworkNs.Module<TimeModule>.Instance.DayTime);

            if (result.Count <= 0) return;

            foreach (var item in result)
            {
                AddBehaviourGroupById(item.Item1.Id, null, -1, item.Item2);
            }
        }

        /// <summary>
        /// Ignores behaviours that are not in the queue. Otherwise it breaks the behaviour, returns
        /// it to the pool and re-sorts so a new front entry is chosen.
        /// </summary>
        public void RemoveBehaviour(CharacterBehaviourInstance behaviour)
        {
            if (characterBehaviourGroup.Contains(behaviour) == false)
                return;
            behaviour.Break();
            characterBehaviourGroup.Remove(behaviour);
            FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.ReturnBehaviour(behaviour);
            BehaviourSort();
        }

        public void RemoveAllBehaviour(Func<CharacterBehaviourInstance, bool> predicate)
        {
            // Walking backwards lets RemoveAt run without skipping the element that slides into
            // the freed index.
            for (int i = characterBehaviourGroup.Count - 1; i >= 0; i--)
            {
                var item = characterBehaviourGroup[i];
                if (predicate(item))
                {
                    item.Break();
                    characterBehaviourGroup.RemoveAt(i);
                    FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.ReturnBehaviour(item);
                }
            }

            BehaviourSort();
        }

        /// <summary>
        /// Stops at the first behaviour with a matching id, so any later duplicates stay queued.
        /// </summary>
        public void RemoveBehaviourById(long id)
        {
            for (int i = 0; i < characterBehaviourGroup.Count; i++)
            {
                var behaviour = characterBehaviourGroup[i];
                if (behaviour.Id == id)
                {
                    RemoveBehaviour(behaviour);
                    break;
                }
            }
        }

        public void ClearAllBehaviour()
        {
            try
            {
                if (characterBehaviourGroup.Count > 0)
                {
                    // The list is copied and cleared before any Break call, so code triggered by
                    // Break sees an empty queue.
                    var ins = characterBehaviourGroup.ToArray();
                    characterBehaviourGroup.Clear();
                    foreach (var behaviour in ins)
                    {
                        // Each Break is wrapped on its own so that one throwing behaviour does not
                        // stop the rest from being broken.
                        try
                        {
                            behaviour.Break();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    characterInfo.OnBeahviourSort?.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Orders behaviours by descending priority, so the highest priority ends up at index 0.
        /// </summary>
        private static Comparison<ICharacterBehaviourGraphBehaviour> characterBehaviourGroupComparison =
            (x, y) => { return y.Priority.CompareTo(x.Priority); };

        /// <summary>
        /// Calling this resets the periodic re-sort timer. After sorting, the front entry is left
        /// as it is, and every other entry is either paused or, if already ended, removed and
        /// returned to the pool.
        /// </summary>
        public void BehaviourSort()
        {
            BehaviourShortCoolDown = 0;

            if (characterBehaviourGroup.Count <= 0) return;

            //行为比较器，优先级高的须在类表前端
            characterBehaviourGroup.Sort(characterBehaviourGroupComparison);

            for (int i = 1; i < characterBehaviourGroup.Count; i++)
            {
                var behaviour = characterBehaviourGroup[i];

                if (behaviour.State != BehaviourState.Pause)
                {
                    if (behaviour.State == BehaviourState.End)
                    {
                        // Decrementing i after RemoveAt makes the next loop step re-check the
                        // element that shifted into this slot.
                        characterBehaviourGroup.RemoveAt(i);
                        i--;
                        FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.ReturnBehaviour(behaviour);
                    }
                    else
                        behaviour.Pause();
                }
            }

            characterInfo.OnBeahviourSort?.Invoke();
        }

        //取得角色是否在建筑内部

        public bool IsInside
        {
            get
            {
                // Looks up the map block under the character. It counts as inside only when a
                // block exists there and is marked inside; if the map module instance is null, the
                // result is false.
                var block = FrameworkNs.Module<MapModule>.Instance?.GetBlock(TiledMapTransfrom.WorldPosToGridPosToInt3NoNY(Position, 0.7f));
                return block != null && block.inside;
            }
        }

        //角色的相关内容
        public ProjectSchoolNs.CharacterNs.Character CharacterInfo { get => characterInfo; }

        //角色的位置
        public Vector3 Position { get => pos; }

        //角色的朝向
        public float RotationY { get => rotY; }

        public bool IsSleep { get => isSleep;}

        //角色所在的格子
        public Vector3Int GridPosition { get => TiledMapTransfrom.WorldPosToGridPosToVector3Int(pos); }

        public Unity.Mathematics.int3 GridPositionInt3 { get => TiledMapTransfrom.WorldPosToGridPosToInt3(pos); }

        public Vector3 GridPositionV3 { get => TiledMapTransfrom.WorldPosToGridPos(pos); }
        
        //着火系数
        public float FireCoefficient { get; set; }

        public float HP { get; set; }
        public float MaxHP { get; set; }

        //移动速度系数
        private float moveSpeedFactor => MoveSpeedFactor.Value;

        /// <summary>
        /// Walk speed is 5 plus 0.03 per point of corporeity. For example, corporeity 50 gives 6.5.
        /// </summary>
        public float GetWalkSpeed()
        {
            return 5f + characterInfo.baseProperty.corporeity.Value * 0.03f;
        }

        /// <summary>
        /// Run speed is 7 plus 0.06 per point of corporeity. For example, corporeity 50 gives 10.
        /// </summary>
        public float GetRunSpeed()
        {
            return 7f + characterInfo.baseProperty.corporeity.Value * 0.06f;
        }

        /// <summary>
        /// Maps each course category to the base property that drives it. Any other category yields
        /// 0.
        /// </summary>
        public float GetCategoryAbility(CategoryType category)
        {
            return category switch
            {
                CategoryType.science => characterInfo.baseProperty.intelligence.Value,
                CategoryType.culture => characterInfo.baseProperty.memory.Value,
                CategoryType.sports => characterInfo.baseProperty.corporeity.Value,
                CategoryType.arts => characterInfo.baseProperty.perceptivity.Value,
                _ => 0
            };
        }

        /// <summary>
        /// Snaps to the nearest navmesh point within 1 unit across all areas. The position is left
        /// unchanged when no point is found.
        /// </summary>
        public void SnapToNavmesh()
        {
            if (UnityEngine.AI.NavMesh.SamplePosition(Position, out var hit, 1f, -1))
            {
                this.SetPosition(hit.position);
            }
        }

        public Vector3 GetPosition()
        {
            return Position;
        }

        /// <summary>
        /// Builds a new list on each read, seeded with a Normal state of weight 0, which the
        /// character module then fills in. Callers get their own copy.
        /// </summary>
        public List<CharacterAnimationStateWeight> AnimationStateWeights
        {
            get
            {
                List<CharacterAnimationStateWeight> list = new List<CharacterAnimationStateWeight>();
                list.Add(new CharacterAnimationStateWeight()
                {
                    State = CharacterAnimationState.Normal,
                    Weight = 0f,
                });

                FrameworkNs.Module<CharacterModule>.Instance.GetCharacterAnimationWeightList(this, list, true);
                return list;
            }
        }

        public AnimationStateController CharacterAnimationController => characterAnimationController;

        /// <summary>
        /// Each nature axis is clamped to the range -2 to 2 after the offset is added. For example,
        /// (1.5, -1) plus (1, 0) becomes (2.5, -1) and is clamped to (2, -1).
        /// </summary>
        public void ModifyNature(Vector2 natureOffset)
        {
            this.CharacterInfo.Nature += natureOffset;
            var clampValue = this.CharacterInfo.Nature;
            clampValue.x = Mathf.Clamp(this.CharacterInfo.Nature.x, -2, 2);
            clampValue.y = Mathf.Clamp(this.CharacterInfo.Nature.y, -2, 2);
            this.CharacterInfo.Nature = clampValue;
        }

        public void ModifyBaseProperty(float value, BasePropertyType type)
        {
            float currentValue = 0;
            float modifyValue  = 0;
            this.CharacterInfo.ModifyBaseProperty(value, type, ref currentValue, ref modifyValue);

            // The icon count is the number of whole-number boundaries crossed. For example, going
            // from 3.8 to 4.1 shows 1, and going from 3.2 to 3.9 shows nothing. Only visible
            // students get the popup.
            var count = Mathf.FloorToInt(modifyValue) - Mathf.FloorToInt(currentValue);
            if (count > 0 && IsVisible)
            {
                if (Job?.JobType == CharacterJobType.student)
                    SceneIconElementGroup.CreateIconCount(type.ToString(), count, this,
                        FrameworkNs.Singleton<AudioManager>.Instance.AudioConfig.KnowledgeGetAudioEffect, ColorPlatteUtil.GetColorByAbilityCount);
            }
        }

        /// <summary>
        /// Every overload ends up in the config version below, which checks the immune list before
        /// the modifier reaches the character record.
        /// </summary>
        public void SetSatisfactionMdify(SatisfactionModifyerSelecter sms, float value = 0)
        {
            SetSatisfactionMdify(sms.satisfactionModifyer, value, null);
        }

        public void SetSatisfactionMdify(SatisfactionModifyerSelecterV2 sms, float value = 0)
        {
            SetSatisfactionMdify(sms.SatisfactionModifyer, value, null);
        }

        public void SetSatisfactionMdify(string name, float value = 0)
        {
            if (!FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(name, out var select))
                return;

            this.SetSatisfactionMdify(select, value, null);
        }

        public void SetSatisfactionMdify(long id, float value = 0)
        {
            if (!FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(id, out var select))
                return;

            this.SetSatisfactionMdify(select, value, null);
        }

        /// <summary>
        /// Immune modifiers are dropped silently. Otherwise the value and optional duration
        /// override are passed to the character record.
        /// </summary>
        public void SetSatisfactionMdify(SatisfactionModifyerConfig currentModifyer, float value = 0, float? overwrideDuration = null)
        {
            if (!SatisfactionImmuneList.Contains(currentModifyer))
            {
                this.characterInfo.SatSatisfactionModifyer(currentModifyer, value, overwrideDuration);
            }
        }

        public void AddSatisfactionMdify(SatisfactionModifyerSelecter sms, float value = 0)
        {
            this.AddSatisfactionMdify(sms.satisfactionModifyer, value);
        }

        /// <summary>
        /// Returns false when the character is immune, so callers can tell whether the modifier was
        /// applied.
        /// </summary>
        public bool AddSatisfactionMdify(SatisfactionModifyerConfig currentModifyer, float value = 0)
        {
            if (!SatisfactionImmuneList.Contains(currentModifyer))
            {
                characterInfo.AddSatisfactionModifyer(currentModifyer, value);
                return true;
            }

            return false;
        }

        public void RemoveSatisfactionModifyer(string value)
        {
            if (!FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.TryGetSatisfactionModifyerConfig(value, out var select))
                return;

            this.characterInfo.RemoveSatisfactionModifyer(this, select);
            SatisfactionIconDic.Remove(select.Id);
        }

        public void RemoveSatisfactionModifyer(SatisfactionModifyerSelecter value)
        {
            this.characterInfo.RemoveSatisfactionModifyer(this, value.Id);
            SatisfactionIconDic.Remove(value.Id);
        }

        public void RemoveSatisfactionModifyer(SatisfactionModifyerSelecterV2 value)
        {
            this.characterInfo.RemoveSatisfactionModifyer(this, value.Id);
            SatisfactionIconDic.Remove(value.Id);
        }

        public void RemoveSatisfactionModifyer(long id)
        {
            this.characterInfo.RemoveSatisfactionModifyer(this, id);
            SatisfactionIconDic.Remove(id);
        }

        public void RemoveSatisfactionModifyer(SatisfactionModifyerConfig currentModifyer)
        {
            if (currentModifyer == null) return;

            this.characterInfo.RemoveSatisfactionModifyer(this, currentModifyer);

            SatisfactionIconDic.Remove(currentModifyer.Id);
        }

        public void RemoveSatisfactionModifyerUnsafe(long id)
        {
            this.characterInfo.RemoveSatisfactionModifyer(this, id);
            SatisfactionIconDic.Remove(id);
        }

        /// <summary>
        /// The modifier is added to the immune list and any active instance is removed from the
        /// record, so immunity takes effect straight away.
        /// </summary>
        public void AddSatisfactionImmune(SatisfactionModifyerSelecter modifyer)
        {
            var modifyerIns = modifyer.satisfactionModifyer;
            SatisfactionImmuneList.Add(modifyerIns);
            if (characterInfo.satisfactionModifyer.ContainsKey(modifyer.Id))
            {
                characterInfo.RemoveSatisfactionModifyer(this, modifyerIns);
            }
        }

        public void RemoveSatisfactionImmune(SatisfactionModifyerSelecter modifyer)
        {
            SatisfactionImmuneList.Remove(modifyer.satisfactionModifyer);
        }

        public void CharacterCustomPropertyOnDayStart()
        {
            characterInfo.CharacterCustomPropertyOnDayStart();
        }

        public void CharacterCustomPropertyOnDayEnd()
        {
            characterInfo.CharacterCustomPropertyOnDayEnd();
        }

        public void UpdateCharacterCustomProperty(float deltaTime)
        {
            characterInfo.UpdateCharacterCustomProperty(deltaTime);
        }

        public bool TryGetCharacterCustomProperty<T>(CharacterCustomPropertyType propertyType,out T characterCustomProperty) where T : ICharacterCustomProperty
        {
            return characterInfo.TryGetCharacterCustomProperty(propertyType, out characterCustomProperty);
        }
        
        /// <summary>
        /// Returns the existing property when there is one. If there is none and autoCreate is set,
        /// it creates one through the property module, registers it on the record and calls Setup
        /// with this entity; otherwise it returns null.
        /// </summary>
        public ICharacterCustomProperty GetCharacterCustomProperty(CharacterCustomPropertyType propertyType, bool autoCreate = true)
        {
            if (characterInfo.TryGetCharacterCustomProperty<ICharacterCustomProperty>(propertyType, out var customProperty))
            {
                return customProperty;
            }
            
            if (autoCreate)
            {
                var property = FrameworkNs.Module<CharacterPropertyModule>.Instance.CreateProperty(propertyType);
                this.characterInfo.AddCharacterCustomProperty(property);
                property.Setup(this);

                return property;
            }

            return null;
        }
        
        /// <summary>
        /// Works like the untyped version, but the created property is cast to T, and default is
        /// returned when nothing exists and autoCreate is off.
        /// </summary>
        public T GetCharacterCustomProperty<T>(CharacterCustomPropertyType propertyType, bool autoCreate = true) where T : ICharacterCustomProperty
        {
            if (characterInfo.TryGetCharacterCustomProperty<T>(propertyType, out var customProperty))
            {
                return customProperty;
            }
            
            if (autoCreate)
            {
                var property = (T)FrameworkNs.Module<CharacterPropertyModule>.Instance.CreateProperty(propertyType);
                this.characterInfo.AddCharacterCustomProperty(property);
                property.Setup(this);

                return property;
            }

            return default;
        }

        /// <summary>
        /// Always yields a property, reusing any existing instance of the type, which makes
        /// repeated calls idempotent.
        /// </summary>
        public T AddCharacterCustomProperty<T>(CharacterCustomPropertyType propertyType) where T : ICharacterCustomProperty
        {
            if (characterInfo.TryGetCharacterCustomProperty<T>(propertyType, out var customProperty))
            {
                return customProperty;
            }
            
            var property = (T)FrameworkNs.Module<CharacterPropertyModule>.Instance.CreateProperty(propertyType);
            this.characterInfo.AddCharacterCustomProperty(property);
            property.Setup(this);

            return property;
        }

        public void RemoveCharacterCustomProperty(CharacterCustomPropertyType characterCustomPropertyType)
        {
            this.characterInfo.RemoveCharacterCustomProperty(characterCustomPropertyType);
        }

        public bool TryGetCharacterCustomPropertyValue(CharacterCustomPropertyType propertyType, out object value)
        {
            if (characterInfo.TryGetCharacterCustomProperty<ICharacterCustomProperty>(propertyType, out var customProperty))
            {
                value = customProperty.Value;
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Creates the counter the first time a service id is asked for, so later reads through
        /// GetBufferedServiceUsageValue see it.
        /// </summary>
        public Property<int> GetOrCreateServiceUsageProperty(long serviceId)
        {
            if (!serviceUsage.TryGetValue(serviceId, out var property))
            {
                property = new Property<int>();
                serviceUsage[serviceId] = property;
            }

            return property;
        }

        /// <summary>
        /// Returns 0 for a service this character has never used.
        /// </summary>
        public int GetBufferedServiceUsageValue(long serviceId)
        {
            if (serviceUsage.TryGetValue(serviceId, out var value))
            {
                return value.BufferdValue;
            }

            return 0;
        }

        /// <summary>
        /// Money goes to the school account even when the value is 0. A floating amount icon only
        /// appears for a non-zero value while the character is visible.
        /// </summary>
        public void EffectMoney(int value, MoneyUseType type, I_FinancialUser user = null)
        {
            FrameworkNs.Module<SchoolModule>.Instance.AddMoney(value, type, user);

            if (value != 0)
            {
                if (IsVisible)
                    SceneIconElementGroup.CreateIconCount("money", value, this,
                        FrameworkNs.Singleton<AudioManager>.Instance.AudioConfig.MoneyGetAudioEffect,
                        ColorPlatteUtil.GetColorByMoneyCount, Vector3.zero);
            }
        }

        /// <summary>
        /// The command's trigger callback always runs. A behaviour is queued only when the command
        /// defines one, and it goes on the executor, not on this entity.
        /// </summary>
        void ICharacterCommandExecutor.Executor(CharacterEntity executor, Command command)
        {
            command.OnTriggerCommand?.Invoke();

            if (command.ExecutBehaviour == null)
                return;

            // The behaviour gets two memory links, this entity as its target and the entity's
            // current position, so it can find the target even after this character moves.
            CharacterBehaviour.MemoryLink[] behaviourMem = new CharacterBehaviour.MemoryLink[]
            {
                new CharacterBehaviour.MemoryLink(this, "CommandTarget"),
                new CharacterBehaviour.MemoryLink(this.Position, "CommandTargetPosition")
            };

            executor.AddBehaviourGroupById(command.ExecutBehaviour.Id, behaviourMem);
        }

        public event Action OnBeforeRemove;
        public event Action OnAfterRemove;

        /// <summary>
        /// Any existing mark is hidden and closed first. A null argument falls back to a copy of
        /// the job's default mark, which is given no expiry through a keepTime of -1. Otherwise a
        /// copy of the given mark is used, so the caller's group is never attached directly.
        /// </summary>
        public void SetCharacterMark(SceneIconElementGroup mark)
        {
            if (characterMark != null)
            {
                characterMark.Hide();
                characterMark.Close();
            }

            if (mark == null)
            {
                characterMark = (SceneIconElementGroup)this.Job?.GetDefualtMark()?.CopyGroup();
                if (characterMark != null)
                {
                    this.characterMark.keepTime = -1;
                    characterMark.Target = this;
                    this.characterMark.Inlt();
                    this.characterMark.Show();
                }
            }
            else
            {
                characterMark = (SceneIconElementGroup)mark.CopyGroup();
                characterMark.Target = this;
                this.characterMark.Inlt();
                this.characterMark.Show();
            }

            if (characterMark != null)
            {
                characterMark.layer = SceneIconLayer.CharacterMark;
            }
        }

        public void DestroyCharacterMark()
        {
            characterMark?.Close();
        }


        public Emote GetEmote()
        {
            return this.SpecialStatus == null ? Emote.Normal : this.SpecialStatus.GetEmote;
        }
    
        /// <summary>
        /// Only raises OnBeforeRemove; the teardown itself happens in AfterRemove.
        /// </summary>
        public void BeforeRemove()
        {
            OnBeforeRemove?.Invoke();
        }

        /// <summary>
        /// Closes the mark and all the icons and ends the special status. Each one is nulled after
        /// closing, so a second call finds nothing left to close.
        /// </summary>
        public void AfterRemove()
        {
            if (characterMark != null)
            {
                characterMark.Close();
                characterMark = null;
            }

            if (SpecialStatus != null)
            {
                SpecialStatus.EndStatus();
                SpecialStatus = null;
            }

            if (SatisfactionIcon != null)
            {
                SatisfactionIcon.Close();
                SatisfactionIcon = null;
            }

            if (sceneIcon != null)
            {
                sceneIcon.Close();
                sceneIcon = null;
            }

            // Every tag on the record is deactivated before OnAfterRemove fires, so listeners see
            // the tag effects already gone.
            foreach (var tagItem in characterInfo.Tags.Values)
            {
                tagItem.DeActive();
            }

            OnAfterRemove?.Invoke();
        }

        public bool IsVisible { get; private set; }

        /// <summary>
        /// An empty template name falls back to the small student portrait card.
        /// </summary>
        public GameObject CreateUIItem(Transform root, string templete = "")
        {
            CharacterCardV2 characterCard;
            if (!string.IsNullOrEmpty(templete))
            {
                characterCard = ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>(templete, UILayer.MiddleUI, root);
            }
            else
            {
                characterCard = ObjectTable.GetUIDataInstanceComponment<CharacterCardV2>("CharacterCard_Student_Portrait_Small", UILayer.MiddleUI, root);                                                                                                                        
            }

            characterCard.SetData(this);

            return characterCard.gameObject;
        }

        public override string ToString()
        {
            return $"{Name}, {Id}";
        }

        //添加角色的行为

        public CharacterBehaviourInstance AddBehaviourGroup(CharacterBehaviour.CharacterBehaviourGroupV2 group,
            IReadOnlyList<CharacterBehaviour.MemoryLink> memoryLink = null, float staticDeadLine = -1f, float setPriority = -1f)
        {
            // A null group yields null without touching the queue.
            if (group == null)
                return null;

            return AddBehaviourGroupById(group.Id, memoryLink, staticDeadLine, setPriority);
        }

        /// <summary>
        /// Resolves the name to an id through the behaviour submodule. An unknown name is logged
        /// and returns null.
        /// </summary>
        public CharacterBehaviourInstance AddBehaviourGroupByName(string name,
            IReadOnlyList<CharacterBehaviour.MemoryLink> memoryLink = null, float staticDeadLine = -1f, float setPriority = -1f)
        {
            if (FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TryGetBehaviourId(name, out var id))
            {
                return AddBehaviourGroupById(id, memoryLink, staticDeadLine, setPriority);
            }

            Debug.LogError("根据指定名称没有找到行为: " + name);
            return null;
        }

        public CharacterBehaviourInstance AddBehaviourGroupById([CharacterBehaviourSelecter] long id,
            IReadOnlyList<CharacterBehaviour.MemoryLink> memoryLink = null, float staticDeadLine = -1f, float setPriority = -1f)
        {
            return AddBehaviourById(id, memoryLink, staticDeadLine, setPriority);
        }

        /// <summary>
        /// An id of 0 means no behaviour and returns null.
        /// </summary>
        public CharacterBehaviourInstance AddBehaviourById([CharacterBehaviourSelecter] long id,
            IReadOnlyList<CharacterBehaviour.MemoryLink> memoryLink = null, float staticDeadLine = -1f, float setPriority = -1f)
        {
            if (id == 0)
                return null;

            // For a behaviour marked unique, an already queued instance with the same graph id is
            // returned instead of adding a second one.
            if (FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.IsUniqueBehaviour(id))
            {
                foreach (var existing in characterBehaviourGroup)
                {
                    if (existing.Graph.Id == id)
                    {
                        // The existing priority is only overwritten when a priority other than the
                        // -1 default was supplied.
                        if (Math.Abs(setPriority - -1f) > Mathf.Epsilon)
                        {
                            existing.Priority = setPriority;
                        }

                        return existing;
                    }
                }
            }

            // The instance comes from the behaviour submodule's pool. A null result is logged as
            // an unknown behaviour and nothing is queued.
            var behaviour = FrameworkNs.Module<CharacterModule>.Instance.CharacterBehaviourSubModule.TakeBehaviour(id, this, memoryLink, staticDeadLine, setPriority);
            if (behaviour == null)
            {
                ProjectSchoolNs.LogNs.Log.BLogger?.LogError($"添加了一个不存在的行为: {id}", null);
                return null;
            }

            characterBehaviourGroup.Add(behaviour);
            // Sorting right away can put the new behaviour at the front and pause the one that was
            // running.
            BehaviourSort();
            return behaviour;
        }
        
        public void GetCommands(ICollection<Command> commands)
        {
            
        }

        /// <summary>
        /// The box is 0.75 by 1.5 by 0.75 with its centre 0.75 above the stored position, so it
        /// runs from the feet up to 1.5 units high.
        /// </summary>
        public Bounds GetBounds()
        {
            return new Bounds(this.pos + new Vector3(0, 0.75f, 0), new Vector3(0.75f, 1.5f, 0.75f));
        }

        /// <summary>
        /// Discipline rises by 0.1 only when the item was actually in the bag.
        /// </summary>
        public void Confiscate(GameItemInstance contrabnd)
        {
            if (BagItem.Remove(contrabnd))
            {
                this.GetCharacterCustomProperty<DisciplineProperty>(CharacterCustomPropertyType.DisciplineProperty).AddValue(0.1f);
            }
        }

        public void TrySetAnimation(int id)
        {
            this.animationID = id;
        }
        
        #region 增益系统
        
        public void AddBuff([BuffSelecter] long buffId, float overwrideTime = -1, bool isRefresh = true)
        {
            if (FrameworkNs.Module<TagAndBuffModule>.Instance.TryGetBuff(buffId, out var buff))
            {
                AddBuff(buff, overwrideTime, isRefresh);
            }
        }
        
        /// <summary>
        /// A null buff or id 0 is ignored, and so is a buff whose ignore mask shares a bit with the
        /// character's job type.
        /// </summary>
        public void AddBuff(Buff Buff, float overwrideTime = -1, bool isRefresh = true)
        {
            if (Buff == null || Buff.id == 0)
            {
                return;
            }

            if (Buff.IgnoreJobType > 0 && Job != null && (Job.JobType & Buff.IgnoreJobType) != 0)
            {
                return;
            }

            // When the same buff is already present, a refresh removes it so a fresh copy with a
            // new timer is added below. Without refresh, the existing buff is kept and nothing is
            // added.
            foreach (var item in characterInfo.Buffs)
            {
                if (item.BuffData == Buff)
                {
                    if (isRefresh)
                    {
                        this.RemoveBuff(Buff.id);
                        break;
                    }

                    return;
                }
            }

            var characterBuffItem = new CharacterBuffItem(Buff, overwrideTime);
            characterBuffItem.SetCharacterEntity(this);
            characterInfo.AddBuff(characterBuffItem);
        }

        public void RemoveBuff(long buffId)
        {
            characterInfo.RemoveBuff(buffId);
        }

        public void RemoveBuff(string buffName)
        {
            characterInfo.RemoveBuff(buffName);
        }

        public void CleanBuff()
        {
            characterInfo.CleanBuff();
        }
        #endregion

        #region 标签系统
        public void AddTag([TagSelecter] long id)
        {
            if (FrameworkNs.Module<TagAndBuffModule>.Instance.TryGetTag(id, out var ins))
            {
                this.AddTag(ins);
            }
        }

        public void AddTag(Tag tag)
        {
            if (tag == null || tag.id == 0)
            {
                return;
            }

            CharacterTagItem characterTagItem = new CharacterTagItem(tag);
            characterTagItem.SetCharacterEntity(this);
            // The tag is only activated when the record accepts it, so a rejected tag never
            // applies its effects.
            if (characterInfo.AddTag(characterTagItem))
            {
                characterTagItem.Active();
            }
        }
            
        public void RemoveTag(long id)
        {                                                         
            characterInfo.RemoveTag(id);
        }
        #endregion

        public CharacterProfession Job =>
            characterInfo.Job;


        /// <summary>
        /// Assigning the same job again does nothing. Otherwise the old job is shut down before the
        /// new one is stored, and the new one is set up with this entity.
        /// </summary>
        public void SetJob(CharacterProfession characterProfession)
        {
            if (this.characterInfo.Job == characterProfession) return;

            this.characterInfo.Job?.Shutdown();
            this.characterInfo.SetJob(characterProfession);

            if (characterProfession != null)
                this.characterInfo.Job.Setup(this);
        }

        public bool TryGetKnowledgeProgress(long id, out SubjectProgress subjectProgress)
        {
            if (this.characterInfo.Job is Student characterJob)
            {
                return characterJob.Knowledge.TryGetValue(id, out subjectProgress);
            }

            subjectProgress = null;
            return false;
        }
        
        /// <summary>
        /// Marking adds 20 to the selection count, compared with 1 for a plain Select.
        /// </summary>
        public void MarkCharacter()
        {
            isMark = FrameworkNs.Module<CharacterModule>.Instance.StarCharacterSubModule.TryAddMarkCharacter(this);
            SelectCount += 20;
        }

        public void UnMarkCharacter()
        {
            FrameworkNs.Module<CharacterModule>.Instance.StarCharacterSubModule.RemoveMarkCharacter(this);
            isMark = false;
        }

        MapLayer I_Selecteable.SelectedType => MapLayer.Character;

        public void Select()
        {
            SingletonMonoBehaviour<CharacterArrows>.Instance.followCharacter = this;
            SelectCount += 1;

            FrameworkNs.Module<CharacterModule>.Instance.StarCharacterSubModule.OnSelectCharacter(this);
        }

        public void DeSelect()
        {
            if (SingletonMonoBehaviour<CharacterArrows>.Instance != null)
                SingletonMonoBehaviour<CharacterArrows>.Instance.followCharacter = null;
        }

        public void Focus(float speed = 0.1f)
        {
            FocusWithTime(speed);
        }

        /// <summary>
        /// Hidden characters are not focused. For visible ones the position is clamped to the floor
        /// view, the floor is set, and the camera moves to the character and then follows it.
        /// </summary>
        public void FocusWithTime(float lerpTime = 0.1f)
        {
            if (!IsVisible) return;

            var pos = FrameworkNs.Module<MapModule>.Instance.FloorViewSubModule.ClampPosition(this.Position);
            // The floor index is the clamped height divided by 3.535534, rounded to the nearest
            // integer. For example, a height of 7.07 gives floor 2.
            int floor = Mathf.RoundToInt(pos.y / 3.535534f);
            FrameworkNs.Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(floor, true);
            FrameworkNs.Module<CameraModule>.Instance.MainControl.MoveTo(pos, true, lerpTime);
            FrameworkNs.Module<CameraModule>.Instance.MainControl.Follow(this);
        }

        public bool debug = false;

        void IDebuggableSelectable.DebugMode(bool mode)
        {
            this.debug = mode;
        }

        bool IDebuggableSelectable.GetDebug()
        {
            return debug;
        }

        void I_Selecteable.OnOverTarget()
        {
        }

        void I_Selecteable.OnLeaveOverTarget()
        {
        }

        public bool IsDestroy => isDestroy;

        IFollowableProxy IHasFollowableProxy.Proxy { get; set; }
    }
}
