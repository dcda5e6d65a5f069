/*
 * Lists the building styles the school has unlocked and starts the area builder with the one
 * picked. The list is rebuilt on enable, when unlocks change, when the building mode panel is
 * pushed or popped, and when a building is removed. Add and Remove switch the builder's tool mode.
 * Only when the builder is idle do they also start a build with no data and enter build mode.
 * Remove does nothing unless the building mode panel is editing.
 */
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map.Object;
using System;
using TMPro;
using UnityEngine.EventSystems;
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs;

/// <summary>
/// Closes the generic widget over HollowStyle so it can be used as a concrete component, as the
/// prefab field of HollowPage requires.
/// </summary>
public class HollowStyleUIWidget : StructureStyleUIWidget<HollowStyle>
{
}

public class StructurePartPage : BuildDataPartPage<BuildingStyleV2>
{
    [SerializeField]
    Button addButtom;
    [SerializeField]
    Button removeButton;
    [SerializeField]
    BuildingStyleUIWidget buildingStyleUIWidgetPrefab;

    void Awake()
    {
        addButtom.onClick.AddListener(OnAdd);
        removeButton.onClick.AddListener(OnRemove);
        // Removing before adding leaves at most one copy of RefreshDatas on each of these events.
        UI_BuildMode_BuildingModePanel.instance.onPush -= RefreshDatas;
        UI_BuildMode_BuildingModePanel.instance.onPush += RefreshDatas;
        UI_BuildMode_BuildingModePanel.instance.onPop -= RefreshDatas;
        UI_BuildMode_BuildingModePanel.instance.onPop += RefreshDatas;
        Module<MapModule>.Instance.BuildingSubModule.OnBuildingRemove -= RefreshDatas;
        Module<MapModule>.Instance.BuildingSubModule.OnBuildingRemove += RefreshDatas;
    }
    /// <summary>
    /// True as soon as one unlocked id resolves to a style. Ids with no style are skipped both here
    /// and in CollectDatas.
    /// </summary>
    public override bool NeedDisplay()
    {
        foreach (int id in Module<SchoolModule>.Instance.UnlockBuildingStyles)
        {
            if (BuildingSubModule.GetBuildingStyleById(id) != null)
            {
                return true;
            }
        }
        return false;
    }

    private void OnEnable()
    {
        Module<SchoolModule>.Instance.OnUnlockBuildingStyleChanged += OnUnlockBuildingStyleChanged;
        RefreshDatas();
    }

    private void OnUnlockBuildingStyleChanged()
    {
        RefreshDatas();
    }

    private void OnDisable()
    {
        Module<SchoolModule>.Instance.OnUnlockBuildingStyleChanged -= OnUnlockBuildingStyleChanged;
    }

    protected override void OnInitGridView(GridView gridView)
    {
        base.OnInitGridView(gridView);
        gridView.SetCellComponentPrefab(buildingStyleUIWidgetPrefab);
    }

    /// <summary>
    /// Sets the picked style as builder data and starts the build, then OnAdd switches the tool to
    /// Add mode.
    /// </summary>
    protected override void OnCellClicked(BuildingStyleV2 data)
    {
        GlobalToolsModule.buildingBuilder.SetData(null, data);
        GlobalToolsModule.buildingBuilder.StartBuild();
        FocusNs.PushBuildModeFC.EnterBuildMode();
        OnAdd();
    }

    /// <summary>
    /// Matching is case-sensitive: "Dorm" matches a style named "Dormitory", but "dorm" does not.
    /// An empty search never reaches this method.
    /// </summary>
    protected override bool IsMatchSearch(BuildingStyleV2 data, string searchString)
    {
        string itemName = data.GetStyleName();
        if (string.IsNullOrEmpty(itemName)) return false;
        if (!itemName.Contains(searchString)) return false;
        return true;
    }

    protected override void CollectDatas()
    {
        foreach (int id in Module<SchoolModule>.Instance.UnlockBuildingStyles)
        {
            BuildingStyleV2 item = BuildingSubModule.GetBuildingStyleById(id);
            if (item != null)
            {
                AddData(item);
            }
        }
    }

    void OnAdd()
    {
        GlobalToolsModule.buildingBuilder.UseTool(AreaBuilder.ModifiMode.Add);
        if(GlobalToolsModule.buildingBuilder.state == AreaBuilder.BuildState.Idle)
        {
            GlobalToolsModule.buildingBuilder.SetData(null, null);
            GlobalToolsModule.buildingBuilder.StartBuild();
            FocusNs.PushBuildModeFC.EnterBuildMode();
        }
    }

    void OnRemove()
    {
        // Removal is only allowed while the building mode panel is editing.
        if (!UI_BuildMode_BuildingModePanel.instance.isEditing) return;
        GlobalToolsModule.buildingBuilder.UseTool(AreaBuilder.ModifiMode.Remove);
        if (GlobalToolsModule.buildingBuilder.state == AreaBuilder.BuildState.Idle)
        {
            GlobalToolsModule.buildingBuilder.SetData(null, null);
            GlobalToolsModule.buildingBuilder.StartBuild();
            FocusNs.PushBuildModeFC.EnterBuildMode();
        }
    }
}
