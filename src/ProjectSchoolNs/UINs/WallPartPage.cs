/*
 * Two grid pages let the player pick a ground or wall style for the room being edited. Each list
 * starts with a placeholder entry of ID -1, then unlocked styles by id, then mod assets flagged as
 * usable by the matching builder. A click passes the entry's ID to SetOverrideGround or
 * SetOverrideWall on the current facility from the organization panel and on the current building
 * from the building panel, whichever is non-null. Leaving either page stops the ground builder if
 * it is drawing.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.WorldNs.WallNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.SchoolNs;
using Zennerix.Map.Object;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.UINs;

public class FacilityGroundPartPage : BuildDataPartPage<Ground>
{
    [SerializeField]
    GroundUIWidget groundUIWidgetPrefab;
    /// <summary>
    /// Both are read from the panel singletons on each access, so a click applies to whatever is
    /// current at that moment.
    /// </summary>
    MapFacility facility => UI_BuildMode_OrganizationModePanel.instance.currentFacility; 
    Building building => UI_BuildMode_BuildingModePanel.instance.currentBuilding; 

    void Awake()
    {
    }

    protected override void OnInitGridView(GridView gridView)
    {
        base.OnInitGridView(gridView);
        gridView.SetCellComponentPrefab(groundUIWidgetPrefab);
    }

    protected override void OnCellClicked(Ground data)
    {
        SetRoomGround(data);
    }
    public override bool NeedDisplay()
    {
        return true;
    }
    protected override bool IsMatchSearch(Ground data, string searchString)
    {
        var groupName = data.GetGroundName();
        if (string.IsNullOrEmpty(groupName)) return false;
        // Matching ignores case: "brick" matches a ground named "Red Brick".
        if (!groupName.Contains(searchString, StringComparison.OrdinalIgnoreCase)) return false;
        return true;
    }

    protected override void CollectDatas()
    {
        // The first cell carries ID -1, and clicking it passes -1 to SetOverrideGround.
        Ground nul = new Ground();
        nul.ID = -1;
        AddData(nul);
        foreach (int id in Module<SchoolModule>.Instance.UnlockGroundStyles)
        {
            AddData(Module<MapModule>.Instance.MapGroundDisplaySubModule.GetGround(id));
        }
        // Mod grounds are added only when their serialized data allows the ground builder.
        foreach (var item in Module<MapModule>.Instance.MapGroundDisplaySubModule.GroundModAssetMap.ModAssetDict)
        {
            var value = item.Value;
            if (value.SerializeData.CanBuildOnGroundBuilder)
            {
                AddData(value.Data);
            }
        }
    }

    private void SetRoomGround(Ground v)
    {
        // Both targets are updated when both are set; with neither set, the click does nothing.
        if (facility != null)
        {
            facility.SetOverrideGround(v.ID);
        }
        if (building != null)
        {
            building.SetOverrideGround(v.ID);
        }
    }

    void OnDisable()
    {
        if(GlobalToolsModule.groundBuilder.state == GroundBuilder.BuildState.Drawing)
        {
            GlobalToolsModule.groundBuilder.StopBuild();
        }
    }
}

public class FacilityWallPartPage : BuildDataPartPage<Wall>
{
    [SerializeField]
    WallUIWidget wallUIWidgetPrefab;
    MapFacility facility => UI_BuildMode_OrganizationModePanel.instance.currentFacility; 
    Building building => UI_BuildMode_BuildingModePanel.instance.currentBuilding;

    protected override void OnInitGridView(GridView gridView)
    {
        base.OnInitGridView(gridView);
        gridView.SetCellComponentPrefab(wallUIWidgetPrefab);
    }

    protected override void OnCellClicked(Wall data)
    {
        SetRoomWall(data);
    }
    public override bool NeedDisplay()
    {
        return true;
    }
    protected override bool IsMatchSearch(Wall data, string searchString)
    {
        return false;
    }

    protected override void CollectDatas()
    {
        // This is the same placeholder as on the ground page: clicking it passes -1 to
        // SetOverrideWall.
        Wall nul = new Wall();
        nul.ID = -1;
        AddData(nul);
        foreach (int id in Module<SchoolModule>.Instance.UnlockWallStyles)
        {
            AddData(Module<MapModule>.Instance.WallSubModule.GetWall(id));
        }

        // When the wall mod map is absent, only the placeholder and unlocked walls are listed.
        if (Module<MapModule>.Instance.WallSubModule.WallModAssetMap != null)
        {
            foreach (var item in Module<MapModule>.Instance.WallSubModule.WallModAssetMap.ModAssetDict)
            {
                var value = item.Value;
                if (value.SerializeData.CanBuildOnWallBuilder)
                {
                    AddData(value.Data);
                }
            }
        }
    }
    private void SetRoomWall(Wall wall)
    {
        if (facility != null)
        {
            facility.SetOverrideWall(wall.ID);
        }
        if (building != null)
        {
            building.SetOverrideWall(wall.ID);
        }
    }
        
    void OnDisable()
    {
        if(GlobalToolsModule.groundBuilder.state == GroundBuilder.BuildState.Drawing)
        {
            GlobalToolsModule.groundBuilder.StopBuild();
        }
    }
}
