/*
 * Acts as the hub for the main game UI, as a stack state machine whose states are panels. Most
 * open methods clear the stack before pushing, so only one main panel is open at a time. The
 * visibility of the main UI and of the message UI is controlled by two lock objects. The first
 * locker to register hides its group, and the group shows again once the last locker is released.
 * Nested serializable GameEvent classes let data-driven events call these methods through the
 * static Instance. Item-fly animations create one controller per input mode, on first use.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs;
using Zennerix;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using Tween = UnityExtensions.Tween;
using UnityEngine;
using UnityExtensions;

using Object = UnityEngine.Object;

/// <summary>
/// 主UI枢纽，负责统一管理所有主UI被打开关闭
/// </summary>
public class UI_Main : StackStateMachineComponent
{
    /// <summary>
    /// Set in Awake. The static open methods and the nested events read it, so they work only after
    /// this component has awoken.
    /// </summary>
    public static UI_Main Instance;
    public MainUIPanel MainUIPanel;
    public MainStatusPanel uiMainPanel;

    public Transform SceneUIRoot, BubbleUIRoot, FacilityUIRoot;

    public Transform TopGroup;
    /// <summary>
    /// These properties read MainUIPanel on every access, so they need that field assigned first.
    /// </summary>
    public MainUITopSSM UITopSSM => MainUIPanel.TopSSM;
    public MainUIRightSSM UIRightSSM => MainUIPanel.RightSSM;
    public MainButtomPanel MainButtonPanel => MainUIPanel.MainButtomPanel;
    public ServiceCountingBlock serviceCounter => MainUIPanel.ServiceCounter;

    public BuildPanel BuildPanel;
    public Transform WindowAndPanel;


    #region 主要功能按钮组

    public OrganizationPanel OrganizationPanel;
    public UI_OrganizationGraph OrganizationGraph;
    public DataPanelV2 dataPanel;

    public FurnitureTabPage furnitureBuildPanel;
    public UI_EconomicsPanel EconomicsPanel;
    public TechnologyPanel technologyPanel;

    public UIPanelBase recruitPanel;
    public StudentRecruitPanel studentRecruitPanel;
    public LiveUserRecruitPanelV2 liveUserRecruitPanelV2;
    public CoursePlanerPanel CoursePanel;
    public Zennerix.DispatchSystem.UI_DispatchPanel dispatchPanel;

    #endregion

    #region 不使用主要功能按钮组顶层UI

    public StudentPanel studentPanel;

    public TeacherPanel staffPanel;

    public OtherStaffPanel otherStaffPanel;

    public SceneryModeWidget SceneryModeWidget;
    public UIPanelBase SceneryModePanel;
    #endregion

    public ThirdPersonUI ThirdPersonPanel;
    public Tween.TweenPlayer UseUI;
    public ItemUseState itemUseState;
    public SchoolBagPanel schoolBag;
    public UISchoolConfigPanel schoolConfigPanel;
    [Tooltip("仅用于教程")]
    public GameObject floorUpDownPanel;

    public event Action onPushState;
    /// <summary>
    /// The base push runs before subscribers are told. A null list of listeners is allowed.
    /// </summary>
    public override void OnPush()
    {
        base.OnPush();

        onPushState?.Invoke();
    }

    /// <summary>
    /// When the recruit panel is already the current state, it is not popped and pushed again; only
    /// its tab changes. The tab is selected only if the panel has a TabControl. The panel is
    /// returned either way.
    /// </summary>
    public static UIPanelBase OpenStudentRecruitPanel()
    {
        var panel = UIPanelsCollecter.GetPanel("招募录取面板");
        if (Instance.currentState != panel)
        {
            Instance.PopAllStates();
            Instance.PushState(panel);
        }

        if (panel.TryGetComponent<TabControl>(out var tabControl))
        {
            tabControl.SelectTab("学员录取");
        }

        return panel;
    }

    /// <summary>
    /// Works like OpenStudentRecruitPanel on the same panel, but selects a different tab.
    /// </summary>
    public static UIPanelBase OpenTeacherRecruitPanel()
    {
        var panel = UIPanelsCollecter.GetPanel("招募录取面板");
        if (Instance.currentState != panel)
        {
            Instance.PopAllStates();
            Instance.PushState(panel);
        }

        if (panel.TryGetComponent<TabControl>(out var tabControl))
        {
            tabControl.SelectTab("教师招募");
        }

        return panel;
    }

    /// <summary>
    /// Works like OpenStudentRecruitPanel on the same panel, but selects a third tab.
    /// </summary>
    public static UIPanelBase OpenOtherStaffRecruitPanel()
    {
        var panel = UIPanelsCollecter.GetPanel("招募录取面板");
        if (Instance.currentState != panel)
        {
            Instance.PopAllStates();
            Instance.PushState(panel);
        }

        if (panel.TryGetComponent<TabControl>(out var tabControl))
        {
            tabControl.SelectTab("职员招募");
        }

        return panel;
    }

    #region 主UI功能
    /// <summary>
    /// Each nested event is serializable so it can be stored as data. Its Invoke forwards to the
    /// singleton.
    /// </summary>
    [Serializable]
    public class GameEvent_ClearPanel : GameEvent
    {
        public override void Invoke()
        {
            UI_Main.Instance.PopAllStates();
        }
    }
    
    [Serializable]
    public class GameEvent_OpenBuildPanel : GameEvent
    {
        public override void Invoke()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
        }
    }
    
    [Serializable]
    public class GameEvent_OpenDispatchPanel : GameEvent
    {
        public override void Invoke()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.dispatchPanel);
        }
    }
    
    [Serializable]
    public class GameEvent_OpenOrganizationPanel : GameEvent
    {
        public override void Invoke()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.OrganizationPanel);
        }
    }
    
    [Serializable]
    public class GameEvent_ShowMainUI : GameEvent
    {
        /// <summary>
        /// The visibility events below return false for showInConclusion. The panel-opening events
        /// above keep the base value.
        /// </summary>
        public override bool showInConclusion => false;

        public override void Invoke()
        {
            UI_Main.Instance.SetMainUIVisible(true);
        }
    }

    [Serializable]
    public class GameEvent_HideMainUI : GameEvent
    {
        /// <summary>
        /// Passed on to SetMainUIVisible. It only matters when hiding.
        /// </summary>
        public bool Immediately;

        public override bool showInConclusion => false;

        public override void Invoke()
        {
            UI_Main.Instance.SetMainUIVisible(false, Immediately);
        }
    }

    [Serializable]
    public class GameEvent_HideAllMainPanel : GameEvent
    {
        public override bool showInConclusion => false;

        public override void Invoke()
        {
            UI_Main.Instance.HideAllMainPanel();
        }
    }

    [Serializable]
    public class GameEvent_ShowMissionAndSoftMessageUI : GameEvent
    {
        public override bool showInConclusion => false;

        public override void Invoke()
        {
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);
        }
    }

    [Serializable]
    public class GameEvent_HideMissionAndSoftMessageUI : GameEvent
    {
        public override bool showInConclusion => false;

        public override void Invoke()
        {
            UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);
        }
    }

    [Serializable]
    public class GameEvent_TutorialFloorPanel : GameEvent
    {
        public bool show;

        public override void Invoke()
        {
            // Switches the tutorial floor panel directly, without going through either UI lock.
            UI_Main.Instance.floorUpDownPanel.SetActive(show);
        }
    }
    #endregion
    
    public void ShowMainButtomPanel()
    {
        // Opens the panel directly, without checking the main UI lock. A later InternalShowMainUI
        // opens it again as well.
        UIPanelsCollecter.Instance.allPanels["底部面板"].OpenPanel();
    }

    public void HideMainButtomPanel()
    {
        UIPanelsCollecter.Instance.allPanels["底部面板"].ClosePanel();
    }
    
    /// <summary>
    /// Called only from UnregisterAllUILocker, once the main lock is free. The top state machine is
    /// returned to its main state after the panels open.
    /// </summary>
    void InternalShowMainUI()
    {
        UIPanelsCollecter.Instance.allPanels["主要功能按钮组"].OpenPanel();
        EconomicsPanel.gameObject.SetActive(true);
        UIPanelsCollecter.Instance.allPanels["底部面板"].OpenPanel();
        UIPanelsCollecter.Instance.allPanels["信息窗口"].OpenPanel();
        UIPanelsCollecter.Instance.allPanels["考试提示器"].OpenPanel();
        UIPanelsCollecter.Instance.allPanels["学校信息"].OpenPanel();
        UITopSSM.PushState(UITopSSM.TopMainState);
    }

    void InternalHideMainUI(bool immediately = false)
    {
        // The list comes from a pool. The using declaration returns it when the method ends, after
        // the loop below has finished.
        using var _1 = CollectionPool.GetCollectionScope<List<UIPanelBase>>();
        var panels = _1.Collection;

        panels.Add(UIPanelsCollecter.Instance.allPanels["主要功能按钮组"]);
        panels.Add(UIPanelsCollecter.Instance.allPanels["主状态面板"]);
        EconomicsPanel.gameObject.SetActive(false);
        panels.Add(UIPanelsCollecter.Instance.allPanels["底部面板"]);
        panels.Add(UIPanelsCollecter.Instance.allPanels["信息窗口"]);
        panels.Add(UIPanelsCollecter.Instance.allPanels["考试提示器"]);
        panels.Add(UIPanelsCollecter.Instance.allPanels["学校信息"]);
        UITopSSM.PopAllStates();

        foreach (var panel in panels)
        {
            // Unity's bool check skips entries that are null or destroyed.
            if (panel)
            {
                panel.ClosePanel();
                if (immediately)
                {
                    var tween = panel.GetComponent<Tween.TweenPlayer>();
                    if (tween != null)
                    {
                        // Sets the close tween to its zero point at once, so the panel does not
                        // wait for the animation.
                        tween.normalizedTime = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 设置主要UI是否可见
    /// </summary>
    /// <param name="isVisible"></param>
    /// <param name="immediately">是否立刻隐藏，而不是等动画</param>
    public void SetMainUIVisible(bool isVisible, bool immediately = false)
    {
        // This instance acts as the locker, so calls from here pair with each other. Only the main
        // UI lock is affected.
        if (isVisible)
        {
            UnregisterAllUILocker(this, true, false);
        }
        else
        {
            RegisterAllUILocker(this, true, false, immediately);
        }
    }
    
    /// <summary>
    /// 设置辅助功能UI是否可见
    /// </summary>
    /// <param name="isVisible"></param>
    public void SetMissionAndSoftMessageUIVisible(bool isVisible)
    {
        if (isVisible)
        {
            UnregisterAllUILocker(this, false, true);
        }
        else
        {
            RegisterAllUILocker(this, false, true);
        }
    }
    
    void InternalShowMissionAndSoftMessageUI()
    {
        UIPanelsCollecter.Instance.allPanels["信息窗口"].OpenPanel();
        // The mission window stays closed while the object inspector is open. The other two panels
        // always open.
        if(!ObjectInspectorPanel.Instance.isOpen)
        UIPanelsCollecter.Instance.allPanels["任务窗口"].OpenPanel();
        UIPanelsCollecter.Instance.allPanels["SoftUIRootV2"].OpenPanel();
    }

    void InternalHideMissionAndSoftMessageUI()
    {
        UIPanelsCollecter.Instance.allPanels["信息窗口"].ClosePanel();
        UIPanelsCollecter.Instance.allPanels["任务窗口"].ClosePanel();
        UIPanelsCollecter.Instance.allPanels["SoftUIRootV2"].ClosePanel();
    }
    
    /// <summary>
    /// 隐藏在UI_Main.FirstState下的界面（主UI界面）
    /// </summary>
    public void HideAllMainPanel()
    {
        // Clears the map's selected object as well as the state stack.
        Instance.PopAllStates();
        Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
    }

    #region UI锁3.26

    /// <summary>
    /// Both locks are created on first use through their properties. Code that reads them through
    /// the properties never sees null.
    /// </summary>
    private LogicLock mainUILogicLock;
    public LogicLock MainUILogicLock => mainUILogicLock ??= new LogicLock();

    private LogicLock messageUILogicLock;
    public LogicLock MessageUILogicLock => messageUILogicLock ??= new LogicLock();

    /// <summary>
    /// Hiding happens only when a lock goes from unlocked to locked. A locker that arrives while
    /// the lock is held only adds itself. For example, A locks and the UI hides; B locks and
    /// nothing changes; A unlocks and the UI stays hidden because B holds the lock; B unlocks and
    /// the UI shows again. `immediately` only affects the main UI.
    /// </summary>
    public void RegisterAllUILocker(object locker, bool mainUI = true, bool messageUI = true, bool immediately = false)
    {
        if (mainUI)
        {
            if (MainUILogicLock.IsLocked)
            {
                MainUILogicLock.Lock(locker);
            }
            else
            {
                MainUILogicLock.Lock(locker);
                InternalHideMainUI(immediately);
            }
        }
        
        if (messageUI)
        {
            if (MessageUILogicLock.IsLocked)
            {
                MessageUILogicLock.Lock(locker);
            }
            else
            {
                MessageUILogicLock.Lock(locker);
                InternalHideMissionAndSoftMessageUI();
            }
        }
    }
    
    /// <summary>
    /// After unlocking, a group is shown again whenever its lock reports it is no longer locked.
    /// </summary>
    public void UnregisterAllUILocker(object locker, bool mainUI = true, bool messageUI = true)
    {
        if (mainUI)
        {
            MainUILogicLock.Unlock(locker);
            if (!MainUILogicLock.IsLocked)
            {
                InternalShowMainUI();
            }
        }
        
        if (messageUI)
        {
            MessageUILogicLock.Unlock(locker);
            if (!MessageUILogicLock.IsLocked)
            {
                InternalShowMissionAndSoftMessageUI();
            }
        }
    }

    #endregion

    private void Awake()
    {
        // Any later instance that awakes replaces this reference.
        Instance = this;
    }

    /// <summary>
    /// 推送UI状态
    /// </summary>
    /// <param name="baseStackStateComponent"></param>
    public void CleanPushState(BaseStackStateComponent baseStackStateComponent)
    {
        // Returns early when the state is already current, so the panel is not closed and opened
        // again. ForceCleanPushState below skips this check.
        if (currentState == baseStackStateComponent)
        {
            return;
        }

        PopAllStates();
        PushState(baseStackStateComponent);
    }

    public void ForceCleanPushState(BaseStackStateComponent baseStackStateComponent)
    {
        PopAllStates();
        PushState(baseStackStateComponent);
    }

    /// <summary>
    /// The return value tells whether the state is open after the call. If the state is already
    /// current, only the top state is popped and false is returned.
    /// </summary>
    public bool Toggle(BaseStackStateComponent state)
    {
        if (currentState == state)
        {
            PopState();
            return false;
        }
        else
        {
            PopAllStates();
            PushState(state);
            return true;
        }
    }

    /// <summary>
    /// 禁用启用顶层UI根物体
    /// </summary>
    /// <param name="active"></param>
    public void SetFacilityUIRootState(bool active = true)
    {
        // While the organization graph is being edited, requests to activate the root are ignored.
        // Requests to deactivate it always apply.
        if (active && UI_BuildMode_OrganizationModePanel.instance.isEditing)
        {
            //组织图建设模式
            return;
        }

        FacilityUIRoot.gameObject.SetActive(active);
    }

    #region 社团锻炼小游戏
    private ClubCharacterPlanPanel clubCharacterPlanPanel;
    public ClubCharacterPlanPanel ClubCharacterPlanPanel => clubCharacterPlanPanel;
    public void OpenClubTrainPanel(ClubBase clubV2,IClubTrainCourt clubCourt = null)
    {
        if (clubV2 == null)
        {
            return;
        }

        if (clubCharacterPlanPanel != null)
        {
            return;
        }

        var asset = ObjectTable.GetUIDataInstance("ClubTrainPlanPanel", UILayer.TopUI);
        clubCharacterPlanPanel = asset.GetComponent<ClubCharacterPlanPanel>();
        UITopSSM.PopAllStates();
        UITopSSM.PushState(clubCharacterPlanPanel);
        clubCharacterPlanPanel.InitClub(clubV2, clubCourt);
    }

    public void CloseClubMiniGame()
    {
        // Does nothing if no plan panel was ever opened. Otherwise the top state machine goes back
        // to its main state.
        if (clubCharacterPlanPanel == null)
        {
            return;
        }

        UITopSSM.PopAllStates();
        UITopSSM.PushState(UITopSSM.TopMainState);
    }
    #endregion
    public void OpenDispatchPanel()
    {
        PopAllStates();
        PushState(dispatchPanel);
    }

    #region 更多详细信息
    public WikiPanel wikiPanel;

    public void ShowWiki(string PanelName, bool showTagGroup = true)
    {
        // If the wiki is already on top, it is popped first so pushing it again reopens it. Unlike
        // most open methods here, other states below stay on the stack.
        if (Instance.currentState == wikiPanel)
        {
            Instance.PopState();
        }

        Instance.PushState(wikiPanel);
        if (!string.IsNullOrEmpty(PanelName))
        {
            wikiPanel.ShowPanel(PanelName, showTagGroup);
        }

        // Moves the wiki to the end of its parent's children, so Unity draws it over the other
        // children.
        wikiPanel.transform.SetAsLastSibling();
    }
    #endregion

    #region 物品飞行动画

    /// <summary>
    /// Creates the controller for the current input mode, once per mode. Focus mode places a copy
    /// of the fly prefab under the research widget, aimed at its tween. Keyboard mode reuses the
    /// prefab itself and its parent.
    /// </summary>
    void InitFly()
    {
        if (FocusManager.Instance.IsFocusMode)
        {
            if (gamepadFlyToTargetControl == null)
            {
                var researchWidget = FindObjectOfType<CurrentResearchStateWidget>();
                var flyObject = Instantiate(MainButtonPanel.FlyToTargetPrefab, researchWidget.transform, false);
                flyObject.TargetTrans = researchWidget.ResearchTween.transform;
                gamepadFlyToTargetControl = new FlyToTargetControl(researchWidget.transform.parent, flyObject);
            }
        }
        else
        {
            if (keyboardFlyToTargetControl == null)
            {
                keyboardFlyToTargetControl =
                    new FlyToTargetControl(MainButtonPanel.FlyToTargetPrefab.transform.parent,
                        MainButtonPanel.FlyToTargetPrefab);
            }
        }
    }

    public void FlyToBagButton(GameObject sourceGo)
    {
        // InitFly must run first so the controller for the current mode exists.
        InitFly();
        if (FocusManager.Instance.IsFocusMode)
        {
            gamepadFlyToTargetControl.FlyToBagButton(sourceGo);
        }
        else
        {
            keyboardFlyToTargetControl.FlyToBagButton(sourceGo);
        }
    }
    
    public void FlyToBagButtonNoInstance(GameObject sourceGo)
    {
        // InitFly must run first for the same reason.
        InitFly();
        if (FocusManager.Instance.IsFocusMode)
        {
            gamepadFlyToTargetControl.FlyToBagButtonNoInstance(sourceGo);
        }
        else
        {
            keyboardFlyToTargetControl.FlyToBagButtonNoInstance(sourceGo);
        }
    }

    /// <summary>
    /// Both stay null until InitFly runs in the matching input mode.
    /// </summary>
    private FlyToTargetControl keyboardFlyToTargetControl, gamepadFlyToTargetControl;
    #endregion
}
