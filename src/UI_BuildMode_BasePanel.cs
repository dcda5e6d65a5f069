/*
 * Base for the build-mode panels. The static Current and IsBuildingMode check the hollow,
 * building, organization and bridge panels in that order, and ApplyBuild and CancelBuild route to
 * the first active one. OnPush enters editing: it sets isEditing, opens the build panel page,
 * registers UI priority and the global state, hides mission and facility UI, and starts summing
 * building-related money changes into buildMoney. OnPop reverses the UI changes and stops the
 * summing. Apply ends through Disable, which resets the top state machine to its main state.
 * Cancel asks for confirmation, then RevertComplete runs the subclass's RevertEdit, refunds
 * buildMoney and rebuilds nav meshes before Disable.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.DisasterNs;
using Zennerix;
using TMPro;

public abstract class UI_BuildMode_BasePanel : UIPanelBase, ProjectSchoolNs.I_GlobalState
{
    /// <summary>
    /// Money use types whose changes are summed into buildMoney while editing.
    /// </summary>
    private static readonly HashSet<MoneyUseType> buildingRelatedMoney = new HashSet<MoneyUseType>()
    {
        MoneyUseType.Build,
        MoneyUseType.Recycle,
        MoneyUseType.Facility,
        MoneyUseType.Furniture,
    };
    public TextMeshProUGUI title;
    [UnityEngine.SerializeField]
    protected ToggleGroup modeGroup;
    [UnityEngine.SerializeField]
    protected Toggle[] modes;
    [UnityEngine.SerializeField]
    protected Button applyButton;
    [UnityEngine.SerializeField]
    protected SButton applyButtonV2;
    [UnityEngine.SerializeField]
    protected Button cancelButton;

    [System.Obsolete]
    public static UI_BuildMode_BasePanel current
    {
        // Returns the building panel only while it is editing, otherwise the organization panel
        // instance, which may be null. Unlike Current, it ignores the hollow and bridge panels.
        get => (UI_BuildMode_BuildingModePanel.instance?.isEditing == true) ? UI_BuildMode_BuildingModePanel.instance as UI_BuildMode_BasePanel : UI_BuildMode_OrganizationModePanel.instance as UI_BuildMode_BasePanel;
    }

    public static bool IsBuildingMode
    {
        get
        {
            if (UI_BuildMode_HollowPanel.instance != null && UI_BuildMode_HollowPanel.instance.isActiveAndEnabled) { return true; }
            if (UI_BuildMode_BuildingModePanel.instance != null && UI_BuildMode_BuildingModePanel.instance.isActiveAndEnabled) { return true; }
            if (UI_BuildMode_OrganizationModePanel.instance != null && UI_BuildMode_OrganizationModePanel.instance.isActiveAndEnabled) { return true; }
            if (UI_BuildMode_BridgePanel.instance != null && UI_BuildMode_BridgePanel.instance.isActiveAndEnabled) { return true; }
            return false;
        }
    }

    public static UI_BuildMode_BasePanel Current
    {
        get
        {
            // When several panels are active, the earlier check wins, so the hollow panel takes
            // precedence.
            if (UI_BuildMode_HollowPanel.instance != null && UI_BuildMode_HollowPanel.instance.isActiveAndEnabled) { return UI_BuildMode_HollowPanel.instance; }
            if (UI_BuildMode_BuildingModePanel.instance != null && UI_BuildMode_BuildingModePanel.instance.isActiveAndEnabled) { return UI_BuildMode_BuildingModePanel.instance; }
            if (UI_BuildMode_OrganizationModePanel.instance != null && UI_BuildMode_OrganizationModePanel.instance.isActiveAndEnabled) { return UI_BuildMode_OrganizationModePanel.instance; }
            if (UI_BuildMode_BridgePanel.instance != null && UI_BuildMode_BridgePanel.instance.isActiveAndEnabled) { return UI_BuildMode_BridgePanel.instance; }
            return null;
        }
    }

    public static void ApplyBuild()
    {
        var c = Current;
        // The second test uses Unity's object truth check, which also rejects a destroyed panel.
        if (c != null && c)
        {
            c.ClickApplyButton();
        }
    }

    public static void CancelBuild()
    {
        var c = Current;
        // Cancel only applies to a panel that is open.
        if (c != null && c && c.isOpen)
        {
            c.Cancel();
        }
    }

    /// <summary>
    /// Prefers the V2 button, then the legacy button; null if neither is assigned.
    /// </summary>
    public GameObject ApplyGo => applyButtonV2 != null ? applyButtonV2.gameObject : (applyButton != null ? applyButton.gameObject : null);

    protected virtual string cancelTitle => Framework.I18nMgr.GetText("编辑将被撤销");
    protected virtual string cancelDescription => "";

    public bool isEditing { get; private set; }

    public abstract AreaBuilder AreaBuilder { get; }
    public virtual int buildingPanelPageID => 2;
    protected virtual string modeName => null;

    protected readonly HashSet<FurnitureInstance> newlyCreatedFurnitures = new HashSet<FurnitureInstance>();
    protected override void Awake()
    {
        base.Awake();
        if (applyButton)
        {
            applyButton.onClick.AddListener(ClickApplyButton);
        }
        if (applyButtonV2)
        {
            applyButtonV2.OnClick.AddListener(ClickApplyButton);
        }
        cancelButton.onClick.AddListener(Cancel);
        // Toggle index equals the ModifiMode integer value, as SyncModifyMode relies on: toggle 0
        // is Add, toggle 1 is Remove.
        if (modes.Length > 0)
        {
            modes[0].onValueChanged.AddListener((isOn) =>
            {
                if (isOn) { UseTool(global::AreaBuilder.ModifiMode.Add); }
            });
        }
        if (modes.Length > 1)
        {
            modes[1].onValueChanged.AddListener((isOn) =>
            {
                if (isOn) { UseTool(global::AreaBuilder.ModifiMode.Remove); }
            });
        }
        // Keeps the toggles in step when the builder changes mode itself.
        if (AreaBuilder)
        {
            AreaBuilder.OnModifyModeChanged += OnModifyModeChanged;
        }
    }

    void OnModifyModeChanged()
    {
        SyncModifyMode((int)AreaBuilder.modifyMode);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The map build module knows about the panel only while it is enabled.
        var mapBuildModule = Module<MapBuildModule>.Instance;
        mapBuildModule.RegisterBuildPanel(this);
    }

    protected override void OnDisable()
    {
        var mapBuildModule = Module<MapBuildModule>.Instance;
        mapBuildModule.UnregisterBuildPanel(this);
        base.OnDisable();
    }

    public virtual void ClickApplyButton()
    {
        Apply();
    }

    public virtual void Apply()
    {
        Disable();
    }

    protected virtual void Disable()
    {
        UI_Main.Instance.UITopSSM.PopAllStates();
        UI_Main.Instance.UITopSSM.PushState(UI_Main.Instance.UITopSSM.TopMainState);
    }

    public void NextTool()
    {
        // Cycles from the active toggle to the next enabled one, wrapping around: with 3 modes and
        // index 2, it tries index 0 first. If nothing is on, the first toggle is chosen. A lone
        // enabled toggle wraps back to itself.
        var index = Helpers.FindIndex(modes, t => t.isActiveAndEnabled && t.isOn);
        if (index >= 0)
        {
            for (int i = 1; i <= modes.Length; i++)
            {
                var nextIndex = (index + i) % modes.Length;
                if (modes[nextIndex].isActiveAndEnabled) { modes[nextIndex].isOn = true; return; }
            }
        }
        else if (modes.Length > 0) { modes[0].isOn = true; }
    }

    public void UseTool(AreaBuilder.ModifiMode modifier)
    {
        SyncModifyMode((int)modifier);
        OnUseTool(modifier);
    }
    protected virtual void OnUseTool(AreaBuilder.ModifiMode modifier)
    {

    }

    public void SyncModifyMode(int mode)
    {
        // Out-of-range modes are ignored rather than throwing.
        if (mode < 0 || mode >= modes.Length) { return; }
        // Changes the toggle without firing onValueChanged, so it does not call UseTool again.
        modes[mode].SetIsOnWithoutNotify(true);
    }

    public virtual bool CancelByEsc()
    {
        Cancel();
        return true;
    }

    public void Cancel()
    {
        // Only the confirm button reverts, through RevertComplete. The cancel button leaves
        // editing untouched.
        CommonMessageBox.NewBox(
            cancelTitle
            , cancelDescription
            , "removeIcon"
            , new[]
            {
                CommonButton.NewConfirmConfigNegative(RevertComplete),
                CommonButton.NewCancelConfig()
            }
            , true, null, "CommonMessageBox", true, true, 999).UIPriority = 999;
    }

    public override void OnPush()
    {
        // isEditing is set before base.OnPush, so OnCreateFurniture starts recording right away.
        GetComponent<CanvasGroup>().interactable = true;
        isEditing = true;
        base.OnPush();

        if (!UI_Main.Instance.BuildPanel.isOpen)
        {
            UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
        }

        UI_Main.Instance.BuildPanel.SetPage(buildingPanelPageID);
        UI_Main.Instance.BuildPanel.SetTypeSelectionState(buildingPanelPageID, false);

        UIManager.Instance.RegisterPriorityReason(this.GetType().Name, 20);
        Module<GlobalStateModule>.Instance.EnterState(this);

        UI_Main.Instance.SetMissionAndSoftMessageUIVisible(false);
        UI_Main.Instance.SetFacilityUIRootState(false);
        UIPanelsCollecter.Instance.allPanels["SoftUIRootV2"].OpenPanel();

        if (ManagementModule.Instance)
        {
            ManagementModule.Instance.gameObject.SetActive(false);
        }

        // Unsubscribing first keeps a repeated OnPush from counting each money change twice.
        Module<SchoolModule>.Instance.onMoneyChange -= AddDeltaMoney;
        Module<SchoolModule>.Instance.onMoneyChange += AddDeltaMoney;
    }

    public override void OnPop()
    {
        GetComponent<CanvasGroup>().interactable = false;
        isEditing = false;
        base.OnPop();
        UI_Main.Instance.BuildPanel.SetTypeSelectionState(buildingPanelPageID, true);

        UIManager.Instance.UnregisterPriorityReason(this.GetType().Name);

        // In focus mode the whole UI stack is cleared. Otherwise the build panel is reopened on
        // this panel's page.
        if (FocusManager.Instance.IsFocusMode)
        {
            UI_Main.Instance.PopAllStates();
        }
        else
        {
            if (!UI_Main.Instance.BuildPanel.isOpen)
            {
                UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
            }

            UI_Main.Instance.BuildPanel.SetPage(buildingPanelPageID);
        }
        UI_Main.Instance.SetMissionAndSoftMessageUIVisible(true);
        UI_Main.Instance.SetFacilityUIRootState(true);

        if (ManagementModule.Instance)
        {
            ManagementModule.Instance.gameObject.SetActive(true);
        }

        // Stops the buildMoney tally. Changes after leaving edit mode are not refunded.
        Module<SchoolModule>.Instance.onMoneyChange -= AddDeltaMoney;
    }

    /// <summary>
    /// An interrupt keeps the edits by applying them rather than reverting.
    /// </summary>
    public virtual void Interrupt(string reason)
    {
        Apply();
    }

    public void TryOpen()
    {
        // Opening is refused during a disaster, and it is a no-op while already editing.
        if (Module<DisasterModule>.Instance.isInDisaster) { return; }

        if (!isEditing)
        {
            UIManager.Instance.ShowTips(this.modeName);
            UI_Main.Instance.UITopSSM.PopAllStates();
            UI_Main.Instance.UITopSSM.PushState(this);
        }
    }

    protected void AddDeltaMoney(int delta, MoneyUseType useType)
    {
        // Example: a Build change of -500 and a Recycle change of +200 leave buildMoney at -300.
        // RevertComplete then adds back +300.
        if (buildingRelatedMoney.Contains(useType))
        {
            this.buildMoney += delta;
        }
    }

    protected int buildMoney;

    protected void RevertComplete()
    {
        RevertEdit();

        MoneyUseType useType;
        I_FinancialUser useTarget;
        // The organization panel books the refund as Facility money against its organization. The
        // other panels book it as Build with no target.
        if (this is UI_BuildMode_OrganizationModePanel org)
        {
            useType = MoneyUseType.Facility;
            useTarget = org.curOrganization;
        }
        else
        {
            useType = MoneyUseType.Build;
            useTarget = null;
        }

        Module<SchoolModule>.Instance.AddMoney(-buildMoney, useType, useTarget);

        // Nav meshes are rebuilt because the revert may have moved, added or removed map objects.
        Module<MapModule>.Instance.NavMeshSubModule.UpdateAllNavMesh(false);

        Disable();
    }

    protected abstract void RevertEdit();

    /// <summary>
    /// Only furniture created while editing is recorded.
    /// </summary>
    public void OnCreateFurniture(FurnitureInstance furniture)
    {
        if (isEditing)
        {
            newlyCreatedFurnitures.Add(furniture);
        }
    }

    /// <summary>
    /// Snapshot of a furniture's template, position, direction and size. It can recreate the
    /// furniture if it was destroyed, or delete it if it was moved or rotated. Size is stored but
    /// not compared.
    /// </summary>
    protected struct FurnitureData
    {
        private long templeteId;
        private Vector3Int pos;
        private Zennerix.FourDirAxis dir;
        private Vector3 size;
        private FurnitureInstance furniture;

        public FurnitureData(FurnitureInstance furniture)
        {
            templeteId = furniture.TempleteId;
            pos = furniture.pos;
            dir = furniture.dir;
            size = furniture.size;
            this.furniture = furniture;
        }

        public void Create()
        {
            Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(templeteId, pos, dir, size);
        }

        public void CreateIfDestroyed()
        {
            if (furniture.IsDestroy)
            {
                Create();
            }
        }

        public void DestroyIfChanged()
        {
            if (furniture.IsDestroy) { return; }
            if (furniture.pos != pos || furniture.dir != dir)
            {
                Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(furniture);
            }
        }
    }

    /// <summary>
    /// Resets the money tally. Subclasses call it after taking their revert snapshot.
    /// </summary>
    public virtual void InitReversionData()
    {
        this.buildMoney = 0;
    }

    /// <summary>
    /// A closed panel ignores the back action. An open one shows the cancel dialog. Either way it
    /// returns false.
    /// </summary>
    public override bool BigBack()
    {
        if (!isOpen)
            return false;
        CancelByEsc();

        return false;
    }
}
