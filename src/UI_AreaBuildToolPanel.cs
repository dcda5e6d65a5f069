/*
 * Drives the action buttons shown for a selected map facility or building: move, remove, edit,
 * clone, repair, save template and club. SetMapFacility or SetBuilding stores the target and sets
 * which buttons are visible and usable, and the click handlers later read that stored target.
 * Move, clone and edit hand a build config made from the facility to the global builder tools.
 * While enabled, the panel listens to the push and pop events of the organization and building
 * edit panels, so edit and clone are locked for the length of an edit session and re-evaluated
 * when it ends. Update keeps the move and repair buttons in step with the current builder and
 * disaster state.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.RedPointNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using GameSetting = ProjectSchoolNs.SettingNs.GameSettingManager;

public class UI_AreaBuildToolPanel : BaseBuildToolPanel
{
    public Button AddButtom;
    public Button RemoveButton;
    public Button OpenInspecterButton;
    public Button saveTemplateButton;
    public Button clubButton;
    /// <summary>
    /// Alias that gives AddButtom its move role; AddButtom is the serialized reference behind it.
    /// </summary>
    public Button moveButton
    {
        get
        {
            return AddButtom;
        }
    }
    /// <summary>
    /// Alias that gives OpenInspecterButton its edit role; it opens build mode rather than an
    /// inspector.
    /// </summary>
    public Button editButton
    {
        get
        {
            return OpenInspecterButton;
        }
    }
    [SerializeField] RedPointDisplay buildRedPointDisplay;
    [SerializeField] Button cloneButton;

    MapFacility curMapfacility;
    ProjectSchoolNs.WorldNs.Building building;

    /// <summary>
    /// Each button is optional in the prefab, so a listener is added only when its reference is
    /// assigned.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (moveButton) moveButton.onClick.AddListener(Move);
        if (RemoveButton) RemoveButton.onClick.AddListener(Remove);
        if (editButton) editButton.onClick.AddListener(EnterBuildMode);
        if (cloneButton) cloneButton.onClick.AddListener(Clone);
        if (repairButton) repairButton.onClick.AddListener(Repair);
        if (saveTemplateButton) saveTemplateButton.onClick.AddListener(SaveTemplate);
        if (clubButton) clubButton.onClick.AddListener(OnClickClub);
    }

    void OnClickClub()
    {
        ProjectSchoolNs.ClubNs.ClubBase club;

        // When the organization has no club, the click does nothing.
        if(Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance.TryGetClubFromOrganization(curMapfacility.organization, out club))
        {
            UI_Main.Instance.OpenClubTrainPanel(club, default);
        }
    }

    /// <summary>
    /// Detaches the move, remove and edit handlers that Awake added.
    /// </summary>
    private void OnDestroy()
    {
        if (moveButton) moveButton.onClick.RemoveListener(Move);
        if (RemoveButton) RemoveButton.onClick.RemoveListener(Remove);
        if (editButton) editButton.onClick.RemoveListener(EnterBuildMode);
    }

    /// <summary>
    /// Subscriptions are paired with the removals in OnDisable, so an inactive panel gets no
    /// edit-mode callbacks. If an edit session is already running on enable, clone is locked with
    /// the plain tip rather than refreshed.
    /// </summary>
    private void OnEnable()
    {
        UI_BuildMode_OrganizationModePanel.instance.onPop += OnExitEditMode;
        UI_BuildMode_OrganizationModePanel.instance.onPush += OnEnterEditMode;
        UI_BuildMode_BuildingModePanel.instance.onPop += OnExitEditMode;
        UI_BuildMode_BuildingModePanel.instance.onPush += OnEnterEditMode;
        RefreshEditButton();
        if (cloneButton)
        {
            if (UI_BuildMode_BasePanel.current.isEditing)
            {
                cloneButton.interactable = false;
                cloneButton.GetComponent<ButtonEvent>().OverrideTipsText = Framework.I18nMgr.GetText("复制", (string)null);
            }
            else RefreshCloneButton();
        }
    }

    /// <summary>
    /// Runs when an edit panel pops. Edit follows CanEdit again, and clone is recomputed from the
    /// current facility.
    /// </summary>
    void OnExitEditMode()
    {
        editButton.interactable = CanEdit();
        RefreshCloneButton();
    }

    /// <summary>
    /// Runs when an edit panel is pushed. Edit and clone stay unusable until OnExitEditMode.
    /// </summary>
    void OnEnterEditMode()
    {
        editButton.interactable = false;
        if (cloneButton)
        {
            cloneButton.interactable = false;
            cloneButton.GetComponent<ButtonEvent>().OverrideTipsText = Framework.I18nMgr.GetText("复制", (string)null);
        }
    }

    /// <summary>
    /// Deselecting and then reselecting the organization runs selection again for it once the
    /// repair is done.
    /// </summary>
    void Repair()
    {
        if (curMapfacility?.organization)
        {
            curMapfacility.organization.Repair(true);
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect(curMapfacility.organization);
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(curMapfacility.organization);
        }
    }

    /// <summary>
    /// A building target is always editable. An organization is not editable if it is registered in
    /// wonderSubModule.orgDict or is obsolete. With no organization the result is true.
    /// </summary>
    bool CanEdit()
    {
        if (building != null) return true;
        if (curMapfacility?.organization && Module<MapModule>.Instance.wonderSubModule.orgDict.ContainsKey(curMapfacility.organization.Id)) return false;
        if (curMapfacility?.organization && curMapfacility.organization.IsObsolete) return false;
        return true;
    }

    void RefreshEditButton()
    {
        var isEditing = UI_BuildMode_BasePanel.current.isEditing;
        // Example: with no edit session and an obsolete organization, this gives false && ... =
        // false, so the button stays disabled.
        editButton.interactable = isEditing == false && CanEdit();
    }

    void RefreshCloneButton()
    {
        if (!cloneButton) return;
        // Clone is offered only for an organization that is not obsolete and whose MaxBuildCount
        // is not 1.
        if (curMapfacility?.organization && curMapfacility.organization.MaxBuildCount != 1 && !curMapfacility.organization.IsObsolete)
        {
            // When the clone feature is still locked, the button stays visible but disabled, and
            // its tip shows the unlock requirement instead of the plain label.
            if (Module<MapModule>.Instance.FacilitySubModule.CanClone)
            {
                //可复制
                cloneButton.interactable = true;
                cloneButton.GetComponent<ButtonEvent>().OverrideTipsText = Framework.I18nMgr.GetText("复制", (string)null);
            }
            else
            {
                //待解锁
                cloneButton.GetComponent<ButtonEvent>().OverrideTipsText = Framework.I18nMgr.GetText("复制设施功能，研究学园改革Ⅱ解锁", (string)null);
                cloneButton.interactable = false;
            }
            // Visibility is decided separately by organizationMover.CanClone, after interactable
            // and tip text have been set.
            cloneButton.gameObject.SetActive(GlobalToolsModule.organizationMover.CanClone(curMapfacility.organization));
        }
        else
        {
            //不可复制
            cloneButton.gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        UI_BuildMode_OrganizationModePanel.instance.onPush -= OnEnterEditMode;
        UI_BuildMode_OrganizationModePanel.instance.onPop -= OnExitEditMode;
        UI_BuildMode_BuildingModePanel.instance.onPush -= OnEnterEditMode;
        UI_BuildMode_BuildingModePanel.instance.onPop -= OnExitEditMode;
    }

    /// <summary>
    /// A facility without an organization is ignored and leaves the previous target in place.
    /// </summary>
    public void SetMapFacility(MapFacility mapFacility)
    {
        if (!mapFacility?.organization) return;
        curMapfacility = mapFacility;
        moveButton.interactable = true;
        RemoveButton.interactable = true;
        // Must run before the broken check below, which reads cloneButton.activeSelf as the result
        // of this refresh.
        RefreshCloneButton();
        RefreshEditButton();
        if (buildRedPointDisplay) buildRedPointDisplay.FullName = mapFacility.Facility ? $"BuildS.{mapFacility.Facility.Id}.Furniture.especial" : null;
        if (repairButton && mapFacility.organization)
        {
            var isBroken = mapFacility.organization.isBroken;
            editButton.gameObject.SetActive(!isBroken);
            moveButton.gameObject.SetActive(!isBroken);
            // Touched only if the refresh left clone visible, so a facility that is not broken
            // does not bring back a clone button the refresh hid.
            if (cloneButton.gameObject.activeSelf) cloneButton.gameObject.SetActive(!isBroken);
            repairButton.gameObject.SetActive(isBroken);
            // The repair cost is shown negated: a price of 300 displays as "-300".
            repairPriceText.text = (-mapFacility.organization.GetRepairPrice()).ToString();
        }
        if (saveTemplateButton)
        {
            saveTemplateButton.gameObject.SetActive(!mapFacility.organization.isWonder);
            saveTemplateButton.interactable = !mapFacility.organization.isBroken;
        }

        // Runs after the broken block, so for an obsolete organization edit, move and save
        // template stay hidden whatever the broken state set.
        if(mapFacility.organization != null)
        {
            if(mapFacility.organization.IsObsolete)
            {
                if (editButton)
                {
                    editButton.gameObject.SetActive(false);
                }
                if (moveButton)
                {
                    moveButton.gameObject.SetActive(false);
                }
                if (saveTemplateButton)
                {
                    saveTemplateButton.gameObject.SetActive(false);
                }
            }
        }

        if (clubButton) clubButton.gameObject.SetActive(mapFacility.organization.isClub);
    }

    /// <summary>
    /// Building targets can't be moved or removed from here. Edit appears only once at least one
    /// building style is unlocked.
    /// </summary>
    public void SetBuilding(ProjectSchoolNs.WorldNs.Building building)
    {
        this.building = building;
        RemoveButton.gameObject.SetActive(false);
        moveButton.gameObject.SetActive(false);
        editButton.gameObject.SetActive(Module<SchoolModule>.Instance.UnlockBuildingStyles.Count > 0);
    }

    /// <summary>
    /// Move is refused when organizationMover.CheckCanStartBuild fails. Otherwise the UI is
    /// prepared first, and then the mover is put into Add mode with the facility's config and
    /// started.
    /// </summary>
    void Move()
    {
        if (curMapfacility == null) return;
        if (!GlobalToolsModule.organizationMover.CheckCanStartBuild()) return;
        var setting = new OrganizationBuilder.OrganzationBuildConfig
        {
            curFacility = curMapfacility,
            curRoom = curMapfacility.Room,
            curOrganization = curMapfacility.Owner,
            templeteFacility = curMapfacility.Facility,

        };
        PrepareMoveOrClone();
        GlobalToolsModule.organizationMover.StartMove(AreaBuilder.ModifiMode.Add, setting);
        GlobalToolsModule.organizationMover.StartBuild();
    }

    /// <summary>
    /// Outside building mode, all UI states are popped first. The camera focuses on the facility,
    /// and the cursor is locked for one frame, then released by a delayed call on the next frame.
    /// </summary>
    void PrepareMoveOrClone()
    {
        if (!UI_BuildMode_BasePanel.IsBuildingMode)
            UI_Main.Instance.PopAllStates();
        curMapfacility.FocusImmediately();     
        Singleton<ProjectSchoolNs.CursorNs.CursorManager>.Instance.CursorLockMode = CursorLockMode.Locked;
        Singleton<TimerManager>.Instance.AddDelayFrameCall(1, () =>
        {
            Singleton<ProjectSchoolNs.CursorNs.CursorManager>.Instance.CursorLockMode = CursorLockMode.None;
        });
    }

    /// <summary>
    /// Unlike Move, this does not call CheckCanStartBuild. The config is passed to
    /// organizationMover.TryClone.
    /// </summary>
    void Clone()
    {
        if (curMapfacility == null) return;
        PrepareMoveOrClone();
        var  setting = new OrganizationBuilder.OrganzationBuildConfig
        {
            curFacility = curMapfacility,
            curRoom = curMapfacility.Room,
            curOrganization = curMapfacility.Owner,
            templeteFacility = curMapfacility.Facility,

        };
        GlobalToolsModule.organizationMover.TryClone(setting);
        
    }

    void Remove()
    {
        if (curMapfacility == null) return;
        if (!GlobalToolsModule.organizationMover.CheckCanStartBuild()) return;
        // The button stays disabled until the delete callback runs, which blocks repeated delete
        // requests.
        RemoveButton.interactable = false;
        GlobalToolsModule.mapObjectDeleter.DeleteOrganization(curMapfacility.organization, false, () =>
        {
            // The panel may have been destroyed by the time the callback fires, so the button
            // reference is checked again.
            if (RemoveButton) RemoveButton.interactable = true;
            // The deletion is committed through the organization panel only when the facility was
            // actually destroyed during an active edit session.
            if (curMapfacility.IsDestroy && UI_BuildMode_OrganizationModePanel.instance.isEditing)
            {
                UI_BuildMode_OrganizationModePanel.instance.ApplyDelete();
            }
        });
    }

    /// <summary>
    /// A stored facility takes precedence over a stored building. With neither, an error is logged.
    /// </summary>
    void EnterBuildMode()
    {
        if (curMapfacility != null)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
            var setting = new OrganizationBuilder.OrganzationBuildConfig
            {
                curFacility = curMapfacility,
                curRoom = curMapfacility.Room,
                curOrganization = curMapfacility.Owner,
                templeteFacility = curMapfacility.Facility,
            }
            ;
            GlobalToolsModule.organizationBuilder.StartBuild(AreaBuilder.ModifiMode.Add, setting);
        }
        else if (building != null)
        {

            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
            // The style is the first entry of styleDict, or if that is empty, the style of the
            // first building site. It may still be null.
            var style = building.styleDict.Values.FirstOrDefault() ?? building.buildingSites.FirstOrDefault()?.style;
            GlobalToolsModule.buildingBuilder.SetData(building, style);
            GlobalToolsModule.buildingBuilder.StartBuild();

        }
        else
        {
            Debug.LogError("没有找到设施");
        }
    }

    void SaveTemplate()
    {
        // Does nothing without an organization, which also covers a building target.
        if (!curMapfacility?.organization) return;
        ProjectSchoolNs.WorldNs.BlueprintSavePanel.Show(curMapfacility);
    }

    void Update()
    {
        // While CheckDisaster reports true, none of the per-frame button updates run.
        if (CheckDisaster()) return;
        // During an organization edit session, move is disabled while the organization mover is
        // the active builder.
        if (UI_BuildMode_OrganizationModePanel.instance.isEditing) moveButton.interactable = !(GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.OrganizationMover);
        if (repairButton)
        {
            // Repair is usable only for a broken organization, outside a disaster, when CanRepair
            // allows it.
            if (curMapfacility?.organization?.isBroken == true) repairButton.interactable = !Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.isInDisaster && curMapfacility.organization.CanRepair();
        }
    }
}
