/*
 * Drives the build-mode panel for editing one organization's facility room. SetData snapshots the
 * state before editing: occupied points, furniture and ground/wall override IDs. It then
 * subscribes to room changes, shows a seat or service counting block, and picks a tool one frame
 * later. While editing, Update, LateUpdate and events keep the tool toggles, area warnings,
 * furniture red points and apply button current. Apply notifies the organization and map modules
 * for new builds; RevertEdit restores the snapshots. OnPush/OnPop and Disable undo the selection,
 * event and UI changes made on entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using FrameworkNs.EventNs;
using Helpers2;
using Zennerix;
using Zennerix.Map;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using UnityExtensions.Tween;
using UnityEngine.Events;
using TMPro;

public class UI_BuildMode_OrganizationModePanel : UI_BuildMode_BasePanel, IEventListener
{
    /// <summary>
    /// Reads the panel from UI_Main's top state machine. It yields null when UI_Main.Instance is
    /// null or the Unity object's bool check fails, as it does for a destroyed object.
    /// </summary>
    public static UI_BuildMode_OrganizationModePanel instance
    {
        get
        {
            var logicInstance = UI_Main.Instance?.UITopSSM.OrganizationModePanel;
            if (logicInstance) return logicInstance;
            return null;
        }
    }

    /// <summary>
    /// Given the name "MinAreaNeeded" in Awake; OnOccupyChanged raises a warning on it when the
    /// room has too few tiles.
    /// </summary>
    [SerializeField]
    private RedPointDisplay addButtonRedPoint;

    /// <summary>
    /// Given the name "MaxAreaNeeded" in Awake; OnOccupyChanged raises a warning on it when the
    /// room has too many tiles.
    /// </summary>
    [SerializeField]
    private RedPointDisplay removeButtonRedPoint;

    public override AreaBuilder AreaBuilder => GlobalToolsModule.organizationBuilder;

    /// <summary>
    /// Set by SetData and cleared by Disable; currentFacility and currentRoom are derived from it,
    /// so both read null once it is cleared.
    /// </summary>
    [NonSerialized]
    public Organization curOrganization;

    public MapFacility currentFacility => curOrganization?.MapFacility;

    public Room currentRoom => currentFacility?.Room;

    /// <summary>
    /// Set to true by SetData and after an automatic problem tool is chosen; cleared when a tool is
    /// used through OnUseTool and when the panel is disabled.
    /// </summary>
    [NonSerialized]
    public bool lazyMode = false;

    public RectTransform widgetRoot;
    /// <summary>
    /// True only when the organization has a ServiceProviderWidget and no SeatProviderWidget. When
    /// false, SetData hides the map field overlay; when true, OnPop hides it on leaving.
    /// </summary>
    private bool hasServiceLayer;
    private SeatCountingBlock seatCountingBlock;
    private ServiceCountingBlock serviceCountingBlock;

    /// <summary>
    /// Starts in SetData as a copy of the room's furniture and is only added to here, by
    /// RefreshFurnitureList, so it also keeps furniture that was later removed.
    /// </summary>
    public HashSet<FurnitureInstance> tempFurnitureList = new HashSet<FurnitureInstance>();

    public override int buildingPanelPageID => 1;

    /// <summary>
    /// Raised by Apply with the current organization for edits as well as new builds, even when the
    /// build notifications threw.
    /// </summary>
    public event Action<Organization> onBuildFinish;

    /// <summary>
    /// Chooses the creation texts when isCreate is set, otherwise the editing texts;
    /// cancelDescription below follows the same split.
    /// </summary>
    protected override string cancelTitle
    {
        get
        {
            if (isCreate) return FrameworkNs.Framework.I18nMgr.GetText("设施将被移除");
            else return FrameworkNs.Framework.I18nMgr.GetText("编辑将被撤销");
        }
    }

    protected override string cancelDescription
    {
        get
        {
            if (isCreate) return FrameworkNs.Framework.I18nMgr.GetText("确定要取消建造吗？所有的花费将被返还。");
            else return FrameworkNs.Framework.I18nMgr.GetText("所有的编辑将被撤销，所有的花费将被返还。");
        }
    }

    /// <summary>
    /// Set by SetData. When true, RevertEdit removes the whole facility, Apply sends the new-build
    /// notifications and ClickApplyButton offers its follow-up panels.
    /// </summary>
    bool isCreate;
    /// <summary>
    /// The room's occupied points at SetData, filled only for edits; RevertEdit compares the
    /// current area against them.
    /// </summary>
    readonly List<Vector3Int> originalPoints = new List<Vector3Int>();

    /// <summary>
    /// Zeroes the build cost and resubscribes AddDeltaMoney. Removing the handler before adding it
    /// keeps a single subscription even when this runs in several sessions. SetData calls it only
    /// for edits.
    /// </summary>
    public void ResetBuildMoney()
    {
        this.buildMoney = 0;
        Module<SchoolModule>.Instance.onMoneyChange -= AddDeltaMoney;
        Module<SchoolModule>.Instance.onMoneyChange += AddDeltaMoney;
    }

    #region 刷新相关
    /// <summary>
    /// One snapshot per furniture piece present at SetData, plus pieces RefreshFurnitureList finds
    /// later that are not in newlyCreatedFurnitures; RevertEdit restores from these.
    /// </summary>
    readonly Dictionary<FurnitureInstance, FurnitureData> originalFurnitures = new Dictionary<FurnitureInstance, FurnitureData>();
    /// <summary>
    /// Names of the red points raised by RefreshState, so ClearFurnitureRedPoints removes exactly
    /// those and nothing else.
    /// </summary>
    readonly HashSet<string> furnitureRedPoints = new HashSet<string>();
    /// <summary>
    /// Ground and wall override IDs captured in SetData and written back by RevertEdit for edits.
    /// </summary>
    int originalGroundId;
    int originalWallId;
    /// <summary>
    /// Undoes a session in a fixed order. Changed original furniture is destroyed and new furniture
    /// deleted first. Then the facility is removed (creation) or the room area and surfaces
    /// restored (edit). Destroyed originals are recreated last, after the area is back.
    /// </summary>
    protected override void RevertEdit()
    {
        var builder = GlobalToolsModule.organizationBuilder;
        var editingRoom = currentFacility.Room;

        foreach (var furnitureData in originalFurnitures.Values)
        {
            furnitureData.DestroyIfChanged();
        }

        // Pieces that are already destroyed are skipped, so only live ones reach DeleteFurniture.
        foreach (var furniture in newlyCreatedFurnitures)
        {
            if(!furniture.IsDestroy) Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(furniture);
        }

        // A new facility is removed outright; the selection is cleared and the inspector closed
        // because the selected object no longer exists.
        if (isCreate)
        {
            GlobalToolsModule.mapObjectDeleter.RemoveFacility(currentFacility);


            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
            ObjectInspectorPanel.Instance.ClosePanel();
        }
        else
        {
            // The area is restored only while the organization builder still targets this room.
            // Points now occupied but absent from originalPoints are collected, the originals
            // re-added, then the collected ones removed. Example: original {A,B}, current {B,C}
            // gives currentOccupy {C}; ModifyAdd({A,B}) adds A back, RemoveOccupy({C}) drops C,
            // leaving {A,B}.
            if (builder.curRoom == editingRoom)
            {
                var currentOccupy = new List<Vector3Int>();
                foreach (var originalRoomPoint in editingRoom.Occupy)
                {
                    if (originalPoints.Contains(originalRoomPoint)) continue;
                    currentOccupy.Add(originalRoomPoint);
                }

                builder.ModifyAdd(originalPoints);
                builder.RemoveOccupy(currentOccupy);
                if (builder.curRoom.facility != null)
                {
                    builder.curRoom.facility.SetOverrideGround(originalGroundId);
                    builder.curRoom.facility.SetOverrideWall(originalWallId);
                }
            }
        }

        foreach (var furnitureData in originalFurnitures.Values)
        {
            furnitureData.CreateIfDestroyed();
        }
    }

    /// <summary>
    /// Hooking OnNonInteractiveClick lets a click on the greyed-out apply button still reach
    /// ClickApplyButton. There ApplyCheck highlights the unmet blocks and shows the tips text.
    /// Toggles 2 and 3 only act when switched on.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        applyButtonV2.OnNonInteractiveClick.AddListener(ClickApplyButton);
        ButtonEvent buttonEvent = applyButtonV2.GetComponent<ButtonEvent>();
        if (buttonEvent)
        {
            buttonEvent.GetTipsObject = GetApplyTips;
        }

        addButtonRedPoint.FullName = "MinAreaNeeded";
        removeButtonRedPoint.FullName = "MaxAreaNeeded";

        modes[2].onValueChanged.AddListener((isOn) => 
        {
            if(isOn) OtherTool();
        });

        modes[3].onValueChanged.AddListener((isOn) => 
        {
            if(isOn) DeleteTool();
        });
    }

    /// <summary>
    /// Syncs the mode toggles to index 3 before the deleter starts, so the UI shows the delete
    /// mode.
    /// </summary>
    void DeleteTool()
    {
        SyncModifyMode(3);
        GlobalToolsModule.mapObjectDeleter.StartBuild();
    }

    protected override void OnEnable()
    {
        // Registers before the base enable; OnDisable unregisters the same handler and clears
        // lazyMode.
        EventHelper.Register<MapLogicEvent, FacilityDetailChangedEA>(this, MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        EventHelper.Unregister<MapLogicEvent, FacilityDetailChangedEA>(this, MapLogicEvent.OnFacilityDetailChanged, OnFacilityDetailChanged);
        lazyMode = false;
        base.OnDisable();
    }

    /// <summary>
    /// Refreshes only when the event names the facility being edited; changes to other facilities
    /// are ignored.
    /// </summary>
    private void OnFacilityDetailChanged(FacilityDetailChangedEA facilityDetailChangedEa)
    {
        if (curOrganization != null && currentFacility != null)
        {
            if (currentFacility.InstanceId == facilityDetailChangedEa.FailityInstanceId)
            {
                RefreshState();
            }
        }
    }

    /// <summary>
    /// New-build notifications go out only for new organizations. An exception there is logged, so
    /// onBuildFinish and base.Apply still run.
    /// </summary>
    public override void Apply()
    {
        try
        {
            if (isCreate && curOrganization)
            {
                Module<OrganizationModule>.Instance.NotifyBuildNewOrganization(curOrganization);
                Module<MapModule>.Instance.NotifyMapUnitBuildChanged(curOrganization.MapFacility, true);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        onBuildFinish?.Invoke(curOrganization);
        base.Apply();
    }

    /// <summary>
    /// Runs the base apply without the new-build notifications or onBuildFinish, then clears the
    /// map selection.
    /// </summary>
    public void ApplyDelete()
    {
        base.Apply();
        Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
    }

    #endregion

    #region 生命周期
    /// <summary>
    /// The room handlers are removed before curOrganization is cleared, because currentRoom is
    /// derived from it and would be null afterwards. In focus mode only the selection is cleared;
    /// otherwise the build panel returns to its facility page with a prompt. Last, a selected
    /// organization that is already destroyed is deselected.
    /// </summary>
    protected override void Disable()
    {
        if (currentRoom != null)
        {
            currentRoom.OnFurnitureListChanged -= RefreshFurnitureList;
            currentRoom.OnOccupyChanged -= OnOccupyChanged;
        }

        this.curOrganization = null;
        base.Disable();

        GlobalToolsModule.instance.StopActiveBuilder();
        if (FocusManager.Instance.IsFocusMode)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
        }
        else
        {
            UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
            if (ObjectInspectorPanel.Instance) ObjectInspectorPanel.Instance.organizationInspector.RefreshPage();
            UI_Main.Instance.BuildPanel.SetPage("设施面板.全部页");
            CommonUIToolKit.AddPromptBox("设施按钮");
        }

        // 有可能散伙了
        Module<GlobalStateModule>.Instance.ExitState(this);
        var lastOrg = Module<MapModule>.Instance.MapSelecterSubModule.selectTarget as Organization;
        if (lastOrg != null && lastOrg.IsDestroy) Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
    }

    /// <summary>
    /// Each frame while editing, this draws the room's selection frame and handles the right-click
    /// shortcut. A right release within 0.2 s of the press, with the left button up, cycles the
    /// tool. Example: press at 10.00 and release at 10.15 gives 0.15 &lt; 0.2, so the tool cycles;
    /// a release at 10.30 is ignored.
    /// </summary>
    void Update()
    {
        if (!isEditing) return;
        if (curOrganization == null || curOrganization.isDestroy) return;
        curOrganization.MapFacility.Room.ShowSelectionFrame();

        // 以下都是快捷操作
        if (InputModule.IsOnUI) return;

        if (GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.furnitureMover || GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.OrganizationMover) return; //移动家具和学院时不能鼠标右键移动相机

        if (Module<InputModule>.Instance.RightButtonDown) rightButtonDownTime = Time.unscaledTime;
        if (Module<InputModule>.Instance.RightButtonUp)
        {
            if (!Module<InputModule>.Instance.LeftButtonPress && Time.unscaledTime - rightButtonDownTime < 0.2f)
            {
                AutoInvokeTool();
            }
        }
    }

    #endregion

    #region 初始化
    /// <summary>
    /// curOrganization is assigned first because currentFacility and currentRoom depend on it. Then
    /// the panel is focused and the room events are hooked. OnOccupyChanged runs once so the area
    /// warnings match the current size. The previous session's snapshots are cleared before new
    /// ones are taken.
    /// </summary>
    public void SetData(Organization curOrganization, bool isCreate = false)
    {
        this.curOrganization = curOrganization;
        lazyMode = true;

        PushObjectInspectorFC.DisableOnceAutoPush();
        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(curOrganization);
        UI_Main.Instance.PopAllStates();
        UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
        UI_Main.Instance.BuildPanel.SetPage("家具面板");
        UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(currentFacility, PlaceableBase.UIPanelType.especial);
        UI_Main.Instance.furnitureBuildPanel.SelectTab(PlaceableBase.UIPanelType.especial);

        title.text = FrameworkNs.Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", curOrganization.GetOrganizationTemplateName());
        // Uses the y of the first occupied point, so the room must hold at least one point here.
        Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(currentFacility.Room.Occupy[0].y, true);
        Module<CameraModule>.Instance.MainControl.MoveTo(currentFacility.GetFacilityWorldPosition());
        ObjectInspectorPanel.Instance.CloseLock.Lock(this);
        if (!isCreate && ObjectInspectorPanel.Instance)
        {
            ObjectInspectorPanel.Instance.organizationInspector.EnterBuildMode();
        }

        ((PixelCameraController)Module<CameraModule>.Instance.MainControl).Zoom = 2;

        // A fresh copy, so later additions do not touch the room's own list.
        tempFurnitureList = new HashSet<FurnitureInstance>(currentFacility.Room.FurnitureInstances);
        currentRoom.OnFurnitureListChanged += RefreshFurnitureList;
        currentRoom.OnOccupyChanged += OnOccupyChanged;
        

        OnOccupyChanged();


        this.isCreate = isCreate;
        originalPoints.Clear();
        originalFurnitures.Clear();
        newlyCreatedFurnitures.Clear();
        var room = currentFacility.Room;

        if (currentFacility != null)
        {
            originalGroundId = currentFacility.overwrideGroundID;
            originalWallId = currentFacility.overwrideWallID;
        }

        // Only edits record the original area, reset the build cost and refresh the apply state; a
        // new facility has no area to restore.
        if (isCreate == false)
        {
            ResetBuildMoney();
            originalPoints.AddRange(room.Occupy);
            RefreshState();
        }

        // Every furniture piece is snapshotted, including on creation, so RevertEdit can restore
        // pieces it changed.
        foreach (var furniture in room.FurnitureInstances)
        {
            originalFurnitures.Add(furniture, new FurnitureData(furniture));
        }

        // 服务层行为
        Helpers.DestroyAllChild(this.widgetRoot);
        this.hasServiceLayer = false;
        if (curOrganization.TryGetModule<SeatProviderWidget>(out var seatProviderWidget))
        {
            if (!seatCountingBlock)
            {
                seatCountingBlock = ObjectTable.GetUIDataInstanceComponment<SeatCountingBlock>("SeatCountingBlock", UILayer.MiddleUI, widgetRoot);
            }

            seatCountingBlock.SetData(seatProviderWidget);
            seatCountingBlock.gameObject.SetActive(true);
            if (serviceCountingBlock) serviceCountingBlock.gameObject.SetActive(false);
        }
        else if (curOrganization.TryGetModule<ServiceProviderWidget>(out var serviceProviderWidget))
        {
            if (!serviceCountingBlock)
            {
                serviceCountingBlock = ObjectTable.GetUIDataInstanceComponment<ServiceCountingBlock>("ServiceCountingBlock", UILayer.MiddleUI, this.widgetRoot);
            }

            serviceCountingBlock.SetData(serviceProviderWidget);
            serviceCountingBlock.gameObject.SetActive(true);
            if (seatCountingBlock) seatCountingBlock.gameObject.SetActive(false);

            hasServiceLayer = true;
        }
        else
        {
            if (seatCountingBlock) seatCountingBlock.gameObject.SetActive(false);
            if (serviceCountingBlock) serviceCountingBlock.gameObject.SetActive(false);
        }

        if (!hasServiceLayer)
        {
            Module<MapModule>.Instance.mapFieldModule.Hide();
        }

        // The tool choice waits one frame; the !this check skips it when the panel was destroyed
        // in between.
        TimerManager.Instance.AddDelayFrameCall(1, () =>
        {
            if (!this)
            {
                return;
            }

            AutoInvokeToolsInEnter();
        });
    }
    #endregion


    #region 面板更新
    /// <summary>
    /// Clears both warnings, then raises at most one. Example with MinOccupy 4 and MaxOccupy 12: 3
    /// tiles warns on the add button, 13 on the remove button, 8 on neither. Exceptions are logged,
    /// not rethrown.
    /// </summary>
    void OnOccupyChanged()
    {
        try
        {
            RedPointManager.Instance.ClearAllRedPoint(addButtonRedPoint.FullName);
            RedPointManager.Instance.ClearAllRedPoint(removeButtonRedPoint.FullName);
            if (currentRoom.Occupy.Count < currentFacility.Facility.MinOccupy)
            {
                RedPointHelper.AddUnqiueRedPointWarning(RedPointManager.Instance, addButtonRedPoint.FullName);
            }
            else if (currentRoom.Occupy.Count > currentFacility.Facility.MaxOccupy)
            {
                RedPointHelper.AddUnqiueRedPointWarning(RedPointManager.Instance, removeButtonRedPoint.FullName);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Skips when the facility is gone or has no room. New furniture goes into tempFurnitureList,
    /// and pieces that are neither newly created nor already snapshotted get a snapshot for
    /// RevertEdit.
    /// </summary>
    private void RefreshFurnitureList()
    {
        if (currentFacility == null || currentFacility.IsDestroy || currentFacility.Room == null)
        {
            return;
        }

        foreach (var i in currentFacility.Room.FurnitureInstances)
        {
            tempFurnitureList.Add(i);
            if (!newlyCreatedFurnitures.Contains(i) && !originalFurnitures.ContainsKey(i))
                originalFurnitures.Add(i, new FurnitureData(i));
        }
    }

    /// <summary>
    /// Runs only while editing and disables the panel if the organization or facility is gone. The
    /// apply button is interactable when there is no necessary problem, and its tween plays only
    /// when that state flips. Each unmet problem raises important red points per recommended
    /// furniture and its tab. Example: a furniture Id of 105 gives "BuildMode.Furniture.105".
    /// </summary>
    void RefreshState()
    {
        if (!isEditing) return;

        ClearFurnitureRedPoints();
        if (curOrganization == null || curOrganization.MapFacility == null)
        {
            Disable();
            return;
        }

        var previous = applyButtonV2.interactable;
        bool canApply = !curOrganization.MapFacility.HaveNecessaryProblem;
        applyButtonV2.interactable = canApply;
        if (canApply != previous)
        { 
            applyButtonV2.GetComponent<TweenPlayer>().SetForwardDirectionAndEnabled();
        }

        // 家具红点提示
        foreach (var necessaryProblem in currentFacility.NecessaryProblemList)
        {
            if (necessaryProblem.IsTrue) continue;
            {
                foreach (var room in necessaryProblem.GetRecommendedFurnitures())
                {
                    var red_point = string.Format("BuildMode.Furniture.{0}", room.Id);
                    RedPointHelper.AddRedPointImportant(RedPointManager.Instance, red_point);
                    furnitureRedPoints.Add(red_point);
                }

                var red_point_2 = necessaryProblem.GetRecommendedFurnitureTab();
                if (red_point_2 != PlaceableBase.UIPanelType.all)
                {
                    var red_point3 = string.Format("BuildMode.FurnitureTab.{0}", red_point_2.ToString());
                    RedPointHelper.AddRedPointImportant(RedPointManager.Instance, red_point3);
                    furnitureRedPoints.Add(red_point3);
                }
            }
        }

    }

    /// <summary>
    /// Unscaled time of the last right-button press; Update compares the release time against it.
    /// </summary>
    float rightButtonDownTime;

    // 工具切换
    public void AutoInvokeTool()
    {
        if (GlobalToolsModule.instance.currentBuilderType != GlobalToolsModule.BuilderType.OrganizationBuilder)
        {
            UseTool(AreaBuilder.ModifiMode.Add);
            return;
        }

        var builder = GlobalToolsModule.organizationBuilder;
        if (builder.modifyMode == AreaBuilder.ModifiMode.Add)
        {
            UseTool(AreaBuilder.ModifiMode.Remove);
        }
        else if (builder.modifyMode == AreaBuilder.ModifiMode.Remove)
        {
            if (curOrganization.MapFacility != null && curOrganization.MapFacility.HaveNecessaryProblem)
            {
                OtherTool();
            }
            else
            {
                UseTool(AreaBuilder.ModifiMode.Add);
            }
        }
    }

    /// <summary>
    /// When a furniture builder becomes active while toggle 2 is shown but off, the toggle is
    /// synced to 2 so the UI matches the active tool.
    /// </summary>
    void LateUpdate()
    {
        if (modes[2].gameObject.activeSelf && !modes[2].isOn)
        {
            var type = GlobalToolsModule.instance.currentBuilderType;
            if (type == GlobalToolsModule.BuilderType.furnitureBuilder ||
                type == GlobalToolsModule.BuilderType.furnitureBuilderV2)
            {
                SyncModifyMode(2);
            }
        }
    }

    /// <summary>
    /// With no problems this moves on with NextTool. Otherwise problems are sorted by descending
    /// priority (1,5,3 becomes 5,3,1). The first unmet non-MinAreaNeeded problem whose
    /// AutoInvokeTool returns true ends the loop.
    /// </summary>
    void OtherTool()
    {
        if (curOrganization.MapFacility == null || !curOrganization.MapFacility.HaveNecessaryProblem)
        {
            NextTool();
            return;
        }
        SyncModifyMode(2);

        curOrganization.MapFacility.NecessaryProblemList.Sort((a, b) => -a.priority.CompareTo(b.priority));
        if (curOrganization.MapFacility.HaveNecessaryProblem)
        {
            foreach (var necessaryProblem in curOrganization.MapFacility.NecessaryProblemList)
            {
                if (necessaryProblem is MinAreaNeeded || necessaryProblem.IsTrue) continue;
                if (necessaryProblem.AutoInvokeTool())
                {
                    break;
                }
            }

            lazyMode = true;
        }
    }

    /// <summary>
    /// 进入建造模式时自动切换的工具
    /// </summary>
    public void AutoInvokeToolsInEnter()
    {
        bool hasSetTool = false;
        SyncModifyMode(2);
        curOrganization.MapFacility.NecessaryProblemList.Sort((a, b) => -a.priority.CompareTo(b.priority));
        if (curOrganization.MapFacility.HaveNecessaryProblem)
        {
            foreach (var necessaryProblem in curOrganization.MapFacility.NecessaryProblemList)
            {
                if (necessaryProblem is MinAreaNeeded || necessaryProblem.IsTrue) continue;
                if (necessaryProblem.AutoInvokeTool())
                {
                    hasSetTool = true;
                    break;
                }
            }

            lazyMode = true;
        }

        if (!hasSetTool)
        {
            UseTool(AreaBuilder.ModifiMode.Add);
        }
    }

    /// <summary>
    /// If another builder is active, the organization builder is started with a config taken from
    /// the current facility. Otherwise only its modify mode is switched.
    /// </summary>
    protected override void OnUseTool(AreaBuilder.ModifiMode modifier)
    {
        base.OnUseTool(modifier);
        lazyMode = false;
        if (GlobalToolsModule.instance.currentBuilderType != GlobalToolsModule.BuilderType.OrganizationBuilder)
        {
            var config = new OrganizationBuilder.OrganzationBuildConfig();
            config.curFacility = currentFacility;
            config.curRoom = currentFacility.Room;
            config.curOrganization = currentFacility.Owner;
            config.templeteFacility = currentFacility.Facility;
            GlobalToolsModule.organizationBuilder.StartBuild(modifier, config);
            return;
        }
        GlobalToolsModule.organizationBuilder.UseTool(modifier);
    }

    #endregion

    #region 栈状态
    /// <summary>
    /// 压入栈的时候触发
    /// </summary>
    public override void OnPush()
    {
        base.OnPush();
        Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
        Singleton<UIManager>.Instance.ShowTips(FrameworkNs.Framework.I18nMgr.GetText("设施建造模式"));
        UI_Main.Instance.BuildPanel.TabControl.TabTitles[4].gameObject.SetActive(true);
        Module<MapModule>.Instance.MapSelecterSubModule.mask = MapLayer.Furniture;
        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake += RefreshState;
    }

    /// <summary>
    /// 面板移除栈的时候触发
    /// </summary>
    public override void OnPop()
    {
        base.OnPop();
        Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = true;
        ObjectInspectorPanel.Instance.CloseLock.Unlock(this);
        Module<MapModule>.Instance.MapSelecterSubModule.mask = MapLayer.All;
        if (hasServiceLayer)
        {
            Module<MapModule>.Instance.mapFieldModule.Hide();
        }

        Module<MapModule>.Instance.NavMeshSubModule.OnNavMeshRebake -= RefreshState;
        UI_Main.Instance.BuildPanel.TabControl.TabTitles[4].gameObject.SetActive(false);
        ClearFurnitureRedPoints();
    }
    #endregion

    /// <summary>
    /// Clears every red point RefreshState recorded and empties the set, so the next refresh starts
    /// from none.
    /// </summary>
    void ClearFurnitureRedPoints()
    {
        foreach (var redPoint in furnitureRedPoints)
        {
            Singleton<RedPointManager>.Instance.ClearAllRedPoint(redPoint);
        }

        furnitureRedPoints.Clear();
    }

    #region 取消确认

    /// <summary>
    /// While a builder other than the organization builder is running, Esc only stops it and
    /// returns false, keeping the panel open. Otherwise it cancels the whole edit and returns true.
    /// </summary>
    public override bool CancelByEsc()
    {
        if (GlobalToolsModule.instance.currentBuilderType != GlobalToolsModule.BuilderType.empty && GlobalToolsModule.instance.currentBuilderType != GlobalToolsModule.BuilderType.OrganizationBuilder)
        {
            GlobalToolsModule.instance.StopActiveBuilder();
            return false;
        }
        Cancel();
        return true;
    }

    /// <summary>
    /// Forces a choice between applying and fully reverting the edit, shown at UI priority 999.
    /// </summary>
    public override void Interrupt(string reason)
    {
        CommonMessageBox.NewBox(reason, FrameworkNs.Framework.I18nMgr.GetText("key建造模式即将开始考试info", "需要退出当前建造模式，您可以选择应用或撤销当前的更改。"),
        "removeIcon", new[]
        {
            CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("应用"), Apply),
            CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("撤销"), RevertComplete)
        }, false).UIPriority = 999;
    }
    #endregion

    #region 应用之前的处理
    /// <summary>
    /// Blocked entirely when ApplyCheck fails. maxGrade is the highest student Level, or 1 with no
    /// students. A new class with maxGrade above 1 gets a choice sized to maxGrade, with grade 3
    /// offered only above 2. Example: maxGrade 2 gives two buttons, each setting the grade then
    /// applying.
    /// </summary>
    public override void ClickApplyButton()
    {
        if (ApplyCheck() == false)
        {
            return;
        }

        var maxGrade = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count > 0
            ? Module<CharacterModule>.Instance.StudentSubModule.studentList
                .Max(s => (s.Job as Student).Level)
            : 1;

        if (curOrganization is Class c && isCreate && maxGrade > 1)
        {
            var options = new CommonButton.CommonButtonConfig[maxGrade];
            options[0] = CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("一年级"), () => { c.ChangeGrade(1); Apply(); });
            options[1] = CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("二年级"), () => { c.ChangeGrade(2); Apply(); });
            if (maxGrade > 2) options[2] = CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("三年级"), () => { c.ChangeGrade(3); Apply(); });
            // Asked while the panel edits, with a build tool's priority reason (20) always
            // registered: the box takes the priority of the build mode's own boxes (Cancel's).
            CommonMessageBox.NewBox(FrameworkNs.Framework.I18nMgr.GetText("选择年级"), "", "", options, true, Priority: 999);
            return;
        }
        else if (curOrganization.ChildHoldAnyOrganization && Module<OrganizationModule>.Instance.IsRoot(curOrganization) == false && isCreate)
        {
            var org = curOrganization;
            Apply();
            UI_Main.Instance.PopAllStates();
            var panel = ObjectTable.GetUIDataInstanceComponment<ManagerOrganzationCreatePanel>("ManagerOrganzationCreatePanel", UILayer.TopUI);
            UI_Main.Instance.PushState(panel);
            panel.SetData(org);
            return;
        }
        else if (curOrganization.modules.FirstT<SchoolStoreModule>() is {} storeModule && isCreate)
        {
            Apply();
            UI_Main.Instance.PopAllStates();
            var panel = ObjectTable.GetUIDataInstanceComponment<SchoolStoreModuleSlotPanel>("SchoolStoreModuleSlotPanel", UILayer.TopUI);
            UI_Main.Instance.PushState(panel);
            panel.SetData(storeModule);
            return;
        }
        else if(curOrganization.modules.FirstT<ClubWidget>() is {} clubModule && isCreate)
        {
            Apply();
            UI_Main.Instance.PopAllStates();
            ClubSelectSiteUtility.SetData(clubModule);
            return;
        }

        base.ClickApplyButton();
    }

    /// <summary>
    /// Returns null when there is no message, so no tooltip shows on the apply button.
    /// </summary>
    UnityEngine.GameObject GetApplyTips()
    {
        string msg = GetApplyTipsText();
        if (string.IsNullOrEmpty(msg)) return null;

        return TipsUtility.GetTextTips(msg);
    }

    /// <summary>
    /// Null when nothing blocks the build; otherwise a red heading followed by one message per
    /// unmet problem, each on its own line.
    /// </summary>
    string GetApplyTipsText()
    {
        if (curOrganization == null || curOrganization.MapFacility == null)
        {
            return null;
        }

        if (!curOrganization.MapFacility.HaveNecessaryProblem)
        {
            return null;
        }

        return "<color=#CD1616>" + FrameworkNs.Framework.I18nMgr.GetText("设施无法完成建造：") + "</color>" + "\n" + String.Join(Environment.NewLine,
        currentFacility.NecessaryProblemList
            .Where(p => !p.IsTrue)
            .Convert(p => CommonConditionUtil.GetMessage(p))
            );
    }

    /// <summary>
    /// False when the organization or its facility is gone, true when there are no problems.
    /// Otherwise it highlights the unmet blocks, shows the tips text and returns false.
    /// </summary>
    bool ApplyCheck()
    {
        if (!curOrganization || curOrganization.MapFacility == null) return false; // 如果当前建筑可能被宿爆了

        if (!curOrganization.MapFacility.HaveNecessaryProblem) return true;
        else
        {
            // Without the required-furniture widget no blocks are highlighted, but apply is still
            // blocked while problems remain.
            var panel = ObjectInspectorPanel.Instance.organizationInspector.GetCurrentPage()?.Widgets?.FirstT<UIOrganizationNecessaryFurnitureWidget>();


            if (panel != null)
            {
                foreach (var block in panel.currentBlocks)
                {
                    if (block.Data.IsTrue == false) block.Highlight();
                }
            }

            var tips = GetApplyTipsText();
            if (!string.IsNullOrEmpty(tips))
                Singleton<UIManager>.Instance.ShowTips(tips);
            return false;
        }
    }
    #endregion



    /// <summary>
    /// Returns false when the panel is closed; while open, the back action is always consumed.
    /// </summary>
    public override bool BigBack()
    {
        if (!isOpen) return false;
        if (CancelByEsc()) return true;
        CancelByEsc();
        return true;
    }
}
