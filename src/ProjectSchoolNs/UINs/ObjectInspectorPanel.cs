/*
 * Routes a selected map object to the matching inspector and keeps the panel, its close button and
 * the mission info window in step. SetData walks a priority-ordered list of items, each pairing a
 * predicate with a state-machine state and an inspector. The first match wins, the previous
 * inspector is hidden if a different one takes over, and open, close and target-changed events are
 * dispatched. The first-level panel registers itself as Instance; the second-level panel in
 * Instance2 is closed whenever the first-level one changes target or closes. Whether closing is
 * allowed depends on Islock, the close LogicLock, map selectability and build editing, rechecked
 * on lock changes and polled in Update.
 */
using System;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using MissionSystem;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class ObjectInspectorPanel : UIPanelBase, IEventSender
    {
        /// <summary>
        /// Set only by the first-level panel in Awake.
        /// </summary>
        public static ObjectInspectorPanel Instance;

        /// <summary>
        /// The second-level panel; the first-level panel closes it before showing a new target and
        /// whenever it closes itself.
        /// </summary>
        [Tooltip("二级")] public ObjectInspectorPanel Instance2;


        [SerializeField] private bool isSecond;
        /// <summary>
        /// Its current state follows the chosen item's State, or emptyState when the target is
        /// cleared.
        /// </summary>
        private StateMachine<State> selectPanel = new();

        private class Item
        {
            public Func<I_Selecteable, bool> CanDisplayFunc;
            public State State;
            public IObjectInspector ObjectInspector;
            /// <summary>
            /// An item without a predicate matches any target.
            /// </summary>
            public bool CanDisplay(I_Selecteable target) => CanDisplayFunc == null || CanDisplayFunc(target);
        }

        [SerializeField] private State emptyState = new();
        [SerializeField] private State characterSelectMode = new();
        [SerializeField] private State furnitureSelectMode = new();
        [SerializeField] private State buildingSelectMode = new();
        [SerializeField] private State eventCircleSelectMode = new();
        [SerializeField] private State organizationSelectMode = new();
        [SerializeField] private State secondCustonSelectMode = new();
        [SerializeField] private State firstCustonSelectMode = new();
        [SerializeField] private State wonderSelectMode = new();
        [SerializeField] private State structureSelectMode = new();
        private IObjectInspector currentInspector;

        /// <summary>
        /// The target now on display. SetData ignores a repeat of it, and it is reset to null on
        /// close.
        /// </summary>
        public I_Selecteable lastTarget { get; private set; }


        private Item[] _items;

        /// <summary>
        /// Built once on first access and then cached. The predicates capture this panel, so
        /// isSecond is read each time a predicate is tested.
        /// </summary>
        private Item[] items => _items ??= InitItems();


        //关闭状态修改是否是打开，这其实是一个可能出现很多分支的检测状态，因此使用事件委托
        //现在事件仅在打开或关闭时触发，外部应该采用   ObjectInspectorPanel.Instance.IsOpen  来检测状态
        public event Action OnStateChanged;

        public IObjectInspector CurrentInspector => currentInspector;

        private void Awake()
        {
            // Only the first-level panel publishes itself and fires OnClose at startup.
            if (isSecond == false)
            {
                Instance = this;
                OnClose?.Invoke();
            }
        }

        protected override void Start()
        {
            if (isSecond == false)
            {
                // Moving the custom inspector's parent to the first sibling makes it render
                // before, and so beneath, its siblings.
                firstCustomInspector.transform.parent.SetAsFirstSibling();
            }
            else
            {
                // Removing before adding keeps at most one ClosePanel subscription, so each pushed
                // UI state closes the second-level panel once.
                UI_Main.Instance.onPushState -= ClosePanel;
                UI_Main.Instance.onPushState += ClosePanel;
            }

            base.Start();
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (isSecond)
            {
                UI_Main.Instance.onPushState -= ClosePanel;
            }
        }

        public override void OpenPanel()
        {
            // isOpen is read before the base call opens the panel, so OnStateChanged fires only on
            // a closed-to-open change and never for the second-level panel.
            var isOpen = this.isOpen;
            base.OpenPanel();
            UI_Main.Instance.UIRightSSM.InfoWindow.CloseMission();

            if (!isOpen && !isSecond) //在打开情况下，将连续打开的开事件压缩为一个，   如 检测器开了，点了角色，无事发生！
            {
                OnStateChanged?.Invoke();
            }
        }

        public override void ClosePanel()
        {
            // Closing an already closed panel is a no-op, so repeated calls fire no extra events.
            if (!isOpen)
            {
                return;
            }
            
            lastTarget = null;
            

            if (currentInspector != null)
            {
                currentInspector.OnHide();
                currentInspector = null;
            }

            if (isSecond == false)
            {
                // Closing the first-level panel always closes the second-level one too.
                Instance2.ClosePanel();
            }

            base.ClosePanel();
            if (isSecond)
                return;

            // Only the first-level panel fires OnStateChanged and may reopen the mission info,
            // which happens only when the mission window has at least one block.
            OnStateChanged?.Invoke();

            if (!MissionWindow.Instance) //在存在任务窗口的前提下
                return;
            var missionBlockDic = MissionWindow.Instance.missionUIBlocks;

            if (missionBlockDic != null && missionBlockDic.Count > 0)
            {
                UI_Main.Instance.UIRightSSM.InfoWindow.OpenMission();
            }
        }

        #region 锁定相关，保留专用锁

        /// <summary>
        /// Created lazily by CloseLock with its change handler attached once; while it is null,
        /// CanClose and Update treat it as unlocked.
        /// </summary>
        private LogicLock closeLock;

        public LogicLock CloseLock
        {
            get
            {
                if (closeLock == null)
                {
                    closeLock = new LogicLock();
                    closeLock.LockStateChanged += OnLockStateChanged;
                }

                return closeLock;
            }
        }

        /// <summary>
        /// A lock change re-evaluates whether the shown inspector's close button works.
        /// </summary>
        private void OnLockStateChanged(bool obj) //关闭检测器逻辑锁
        {
            if (currentInspector.IsNotNull())
            {
                currentInspector.SetCloseCallback(CanClose() ? OnClickClose : null);
            }

            OnStateChanged?.Invoke();
        }

        #endregion

        #region 外部锁Islock

        private bool isLock;

        /// <summary>
        /// While true, SetData ignores every call, including clearing with null, CanClose returns
        /// false, and BigBack returns false without closing.
        /// </summary>
        public bool Islock
        {
            get => isLock;
            //保留外部锁的开关及相应关闭检测器
            set
            {
                isLock = value;
                if (currentInspector.IsNotNull())
                {
                    currentInspector.SetCloseCallback(CanClose() ? OnClickClose : null);
                }

                OnStateChanged?.Invoke();
            }
        }

        #endregion

        /// <summary>
        /// Clears the panel only when the given non-null target is the one on display, and returns
        /// whether it did.
        /// </summary>
        public bool UnsetData(I_Selecteable target)
        {
            if (lastTarget == target && target != null)
            {
                SetData(null);
                return true;
            }

            return false;
        }

        #region SetData核心部分

        public void SetData(I_Selecteable target)
        {
            if (Islock) //外部锁
                return;

            // A second-level target that asks for it pops all UI states before it is shown.
            if (isSecond && target != null && target.popAllIfInSecondInspector)
            {
                UI_Main.Instance.PopAllStates();
            }

            // A null target is the clear path: it sets the empty state, dispatches target-changed
            // and close events, closes the mission info if the panel was open, and closes the
            // panel.
            if (target == null)
            {
                selectPanel.currentState = emptyState;

                this.Dispatch(UIEvent.OnInspectorTargetChanged, target);
                this.Dispatch(UIEvent.OnCloseInspector, target);

                if (isOpen)
                {
                    UI_Main.Instance.UIRightSSM.InfoWindow.CloseMission(); //任务栏的关闭，在领地信息打开时候，会提前把任务选择界面关闭了
                }

                ClosePanel();
                lastTarget = null;

                return;
            }

            // Selecting the same target again changes nothing and dispatches no events.
            if (lastTarget == target) //对比上次打开的。相当于重复打开，先返回
            {
                return;
            }

            if (isSecond == false)
            {
                Instance2.ClosePanel(); //二级关闭
                UI_Main.Instance.UIRightSSM.InfoWindow.CloseMission(); //任务栏信息
            }

            // Cleared before the search, so lastTarget stays null if no item matches.
            lastTarget = null;

            IObjectInspector newInspector = null;
            State newState = null;
            bool isChange;

            // Items are tested in InitItems order and the first match wins. For example, furniture
            // in a room whose facility has an owner matches the organization item before the plain
            // furniture item.
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i]; //检测信息类型
                if (item.CanDisplay(target)) //满足开启条件，进入打开阶段
                {
                    newInspector = item.ObjectInspector; //检测
                    newState = item.State; //切换状态
                    break;
                }
            }

            // When the same inspector handles the new target it only gets SetTarget and no hide or
            // show, so its GameObject stays active.
            isChange = newInspector != currentInspector; //本次检测得到的是否和上次一样
            if (isChange && currentInspector != null)
            {
                currentInspector.OnHide();
                currentInspector = null; //关闭对应的面板
            }

            if (newInspector != null) //正常读取检测的类型
            {
                currentInspector = newInspector;
                if (selectPanel.currentState != newState)
                {
                    selectPanel.currentState = newState;
                }

                lastTarget = target;
                currentInspector.SetTarget(target);

                if (isChange)
                {
                    currentInspector.OnShow();
                }

                OnStateChanged?.Invoke();

                this.Dispatch(UIEvent.OnInspectorTargetChanged, target);
            }

            // When no item matched and no inspector is active, the panel closes and a close event
            // is sent with the unmatched target.
            if (currentInspector == null)
            {
                ClosePanel();
                UI_Main.Instance.UIRightSSM.InfoWindow.CloseMission(); //外部事件触发打开检测但无预新类型 任务栏打开。
                this.Dispatch(UIEvent.OnCloseInspector, target);
            }
            else
            {
                OpenPanel();
                this.Dispatch(UIEvent.OnOpenInspector, target);
            }

            if (currentInspector != null)
            {
                // The close callback is handed over only when CanClose allows it; a null callback
                // disables the inspector's close button.
                currentInspector.SetCloseCallback(CanClose() ? OnClickClose : null);
                //检测器是否可关闭(按钮可用否) 由两者决定（1、内部 光标锁Locked什么时候可选 2、外部 Islock开关） "关闭按钮"                  
            }
        }
        #endregion

        #region canclose这是cancanclose，为什么内部锁的相关属性写在canclose里面而不是setdata里

        private bool canSelect;
        private bool inBuild;

        /// <summary>
        /// Returns false for the second-level panel, under Islock, under the close lock, when the
        /// map cannot select, or while the build panel is editing. Past the lock checks it also
        /// caches the selectability and editing flags that Update compares against.
        /// </summary>
        public bool CanClose()
        {
            if (isLock ||
                isSecond == true ||
                closeLock?.IsLocked == true)
                return false;

            canSelect = Module<MapModule>.Instance.MapSelecterSubModule.CanSelect;
            inBuild = UI_BuildMode_BuildingModePanel.instance != null && UI_BuildMode_BuildingModePanel.instance.isEditing;
            if (!canSelect) //在建造模式或其他不可选择的情况下
                return false;
            if (inBuild)
                return false;
            return true;
        }

        #endregion

        private void Update()
        {
            // Skipped while any lock holds, since CanClose is false then regardless of the polled
            // flags.
            if (isSecond || isLock || closeLock?.IsLocked == true)
                return;
            // Polls the two flags against the values cached by the last CanClose; because CanClose
            // refreshes that cache, a change triggers one refresh rather than one per frame.
            if (canSelect != Module<MapModule>.Instance.MapSelecterSubModule.CanSelect ||
                inBuild != (UI_BuildMode_BuildingModePanel.instance != null && UI_BuildMode_BuildingModePanel.instance.isEditing)
               )
            {
                if (currentInspector != null)
                {
                    currentInspector.SetCloseCallback(CanClose() ? OnClickClose : null);
                    OnStateChanged?.Invoke();
                }
            }
        }

        private void OnClickClose()
        {
            Close();
        }

        public void Close()
        {
            // Map selection is cleared first, then the panel is cleared only if a target is on
            // display.
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(null);

            if (lastTarget.IsNotNull()) //检测目标存在才要关闭窗口
            {
                SetData(null);
            }
        }


        #region 界面

        // 顺序，越靠前优先级越高
        //角色
        public CharacterInspecterV2 characterInspecter;
        //事物
        public FurnitureInspecter furnitureInspecter;
        //建筑
        public BuildingInspector buildingInspecter;
        //盛放魔法阵
        public EventCircleInspecter eventCircleInspecter;
        //组织
        public OrganizationInspector organizationInspector;
        //未完成奇观
        public UnfinishedWonderInspector unfinishedWonderInspector;
        //施工中建筑
        public StructureInspecter structureInspecter;

        //所有二级界面
        [FormerlySerializedAs("customInspector")]
        public CustomInspector secondCustomInspector;

        //所有一级界面
        public CustomInspector firstCustomInspector;

        /// <summary>
        /// The organization inspector appears twice. The first entry matches furniture in a room
        /// whose mapped facility has an owner, skips the facility type 1700, and never matches on
        /// the second-level panel. The later entry matches an Organization that has a MapFacility.
        /// </summary>
        private Item[] InitItems()
        {
            //现实情况是谁优先加载
            //！最好加载顺序和预设顺序一样
            Item[] items = new[]
            {
                new Item() //最重要的是角色界面
                {
                    State = characterSelectMode, ObjectInspector = characterInspecter,
                    CanDisplayFunc = target => target is Zennerix.CharacterSystem.CharacterEntity //还有对应的目标类型
                },
                new Item
                {
                    State = organizationSelectMode,
                    ObjectInspector = organizationInspector,
                    CanDisplayFunc = target =>
                    {
                        if (isSecond)
                        {
                            return false;
                        }

                        if (target is FurnitureInstance f && f.Owner is Room r &&
                            Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(
                                r, out var mapFacility) && mapFacility.Owner != null)
                        {
                            if (mapFacility.Facility.facilityType.FacilityTypeID == 1700)
                            {
                                return false;
                            }

                            return true;
                        }

                        return false;
                    }
                },
                new Item
                {
                    State = furnitureSelectMode,
                    ObjectInspector = furnitureInspecter,
                    CanDisplayFunc = target => target is FurnitureInstance
                },
                new Item() //施工中建筑检测器
                {
                    State = structureSelectMode, ObjectInspector = structureInspecter,
                    CanDisplayFunc = target => target is ProcedureStructure
                },
                new Item()
                {
                    State = wonderSelectMode,
                    ObjectInspector = unfinishedWonderInspector,
                    CanDisplayFunc = target =>
                    {
                        // An Organization with a wonder entry is shown here only while the wonder
                        // is unfinished; a finished one falls through to the later items.
                        if (target is Organization org)
                        {
                            if (Module<MapModule>.Instance.wonderSubModule.orgDict.TryGetValue(org.Id, out var wonder))
                                return !wonder.isCompletelyFinished;
                        }

                        return false;
                    }
                },
                new Item()
                {
                    State = buildingSelectMode, ObjectInspector = buildingInspecter,
                    CanDisplayFunc = target => target is Building
                },
                new Item()
                {
                    State = eventCircleSelectMode,
                    ObjectInspector = eventCircleInspecter,
                    CanDisplayFunc = target => target is EventCircle.EventCircleInstanceV2
                },
                new Item()
                {
                    State = organizationSelectMode, ObjectInspector = organizationInspector,
                    CanDisplayFunc = target =>
                        target is Organization org && org.MapFacility != null
                },
                new Item()
                {
                    State = secondCustonSelectMode, ObjectInspector = secondCustomInspector,
                    CanDisplayFunc = target => target is I_SecondCustomInspectorObject
                },
                new Item()
                {
                    State = firstCustonSelectMode, ObjectInspector = firstCustomInspector,
                    CanDisplayFunc = target => target is I_FirstCustomInspectorObject
                },
            };
            return items;
        }

        #endregion

        public override bool BigBack()
        {
            base.BigBack();
            // Under Islock the back action is refused with false; otherwise the panel clears its
            // target and reports the back as handled.
            if (Islock)
                return false;
            Close();
            return true;
        }
    }
}
