/*
 * Lets the player edit one existing Building and either keep or undo the changes. SetData stores
 * the building and snapshots its sites, ground and wall overrides, then switches the UI to the
 * structure page and starts the building builder with the Add tool. While editing, other code
 * reports changes through RegisterChangedBuilding, RegisterChangedBuildingSite and
 * DeleteFurniture, which fill the reversion fields. Apply keeps or removes the building and, in
 * sandbox mode, completes its sites at once; RevertEdit replays the snapshots to undo. SetData
 * must run first, because InitReversionData, OnUseTool and Apply all read currentBuilding.
 */
using System.Collections.Generic;
using System.Linq;
using Helpers2;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.Utilities;
using UnityEngine;
using UnityExtensions;
using static ProjectSchoolNs.BuildNs.MapBuildModule;
using static FrameworkNs.Framework;

public class UI_BuildMode_BuildingModePanel : UI_BuildMode_BasePanel
{
    /// <summary>
    /// Returns the edit pad held by the top UI state machine when it evaluates true, and otherwise
    /// null.
    /// </summary>
    public static UI_BuildMode_BuildingModePanel instance
    {
        get
        {
            if (UI_Main.Instance?.UITopSSM.BuildingEditePad)
                return UI_Main.Instance.UITopSSM.BuildingEditePad;

            return null;
        }
    }

    /// <summary>
    /// Holds one entry for each site the building had when editing began, with copies of its Occupy
    /// and pointsToReplace arrays. The flag turns true only once RegisterChangedBuildingSite
    /// reports that site.
    /// </summary>
    readonly Dictionary<BuildingSite, (Vector3Int[] Occupy, Vector3Int[] PointsToReplace, bool IsRebuilld)> originalBuildingSites = new();
    readonly List<FurnitureData> deletedFurnitures = new();
    public readonly HashSet<BuildingSite> newBuildingSites = new();
    public Building currentBuilding;

    int originalGroundId;
    int originalWallId;

    public override void InitReversionData()
    {
        base.InitReversionData();

        // 清除上次修订数据
        originalBuildingOccupy = null;
        deletedFurnitures.Clear();
        newlyCreatedFurnitures.Clear();
        newBuildingSites.Clear();
        originalBuildingSites.Clear();
        // This dereferences currentBuilding, so SetData assigns the building before calling this
        // method.
        foreach (var buildingSite in currentBuilding.buildingSites)
            originalBuildingSites.Add(buildingSite, (buildingSite.Occupy.ToArray(), buildingSite.pointsToReplace.ToArray(), false));
    }

    (Vector3Int, int)[] originalBuildingOccupy;

    public Zennerix.Map.Object.BuildingStyleV2 currentBuildingStyle => GlobalToolsModule.buildingBuilder.currentBuildingStyle;

    public void SetData(Building building)
    {
        currentBuilding = building;

        InitReversionData();

        UI_Main.Instance.PopAllStates();
        UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
        UI_Main.Instance.BuildPanel.SetPage("结构面板");

        title.text = I18nMgr.GetFormartText("key空格占位符", "{0}", currentBuildingStyle.GetStyleName());

        originalGroundId = building.overwrideGroundID;
        originalWallId = building.overwrideWallID;

        UseTool(AreaBuilder.ModifiMode.Add);
    }

    void Update()
    {
        if (!isEditing)
            return;

        // When the shared cancel input fires while the left button is up, the building tool is
        // selected again, so cancelling another tool returns to editing.
        if (Module<MapBuildModule>.Instance.MapBuildMouseHelper.IsCommonCancel() && !Module<InputModule>.Instance.LeftButtonPress)
            AutoInvokeTool();
    }

    public void AutoInvokeTool()
    {
        // Only switches when a different builder is active, so repeated cancels do not restart the
        // tool.
        if (GlobalToolsModule.instance.currentBuilderType != GlobalToolsModule.BuilderType.BuildingBuilder)
            UseTool(AreaBuilder.ModifiMode.Add);
    }

    protected override void OnUseTool(AreaBuilder.ModifiMode modifier)
    {
        base.OnUseTool(modifier);
        GlobalToolsModule.buildingBuilder.UseTool(modifier);

        // Binds the building and starts a build session only when the builder is idle; changing
        // the modifier during a session keeps that session.
        if (GlobalToolsModule.buildingBuilder.state == BuildingBuilder.BuildState.Idle)
        {
            GlobalToolsModule.buildingBuilder.SetData(currentBuilding, currentBuildingStyle);
            GlobalToolsModule.buildingBuilder.StartBuild();
        }
    }

    protected override void Disable()
    {
        GlobalToolsModule.buildingBuilder.StopBuild();

        base.Disable();

        currentBuilding = null;

        Module<GlobalStateModule>.Instance.ExitState(this);
    }

    public override void OnPush()
    {
        base.OnPush();

        Module<MapBuildModule>.Instance.RegisterDeleteLocker(this);

        var buildingPage = UI_Main.Instance.BuildPanel.buildingTabPage;
        buildingPage.hollowTab.gameObject.SetActive(false);
        buildingPage.buildingTab.SelectTab();
        // The same tab title is hidden again in OnPop.
        UI_Main.Instance.BuildPanel.TabControl.TabTitles[4].gameObject.SetActive(true);
    }

    public override void OnPop()
    {
        base.OnPop();

        Module<MapBuildModule>.Instance.UnregisterDeleteLocker(this);

        var buildingPage = UI_Main.Instance.BuildPanel.buildingTabPage;
        buildingPage.hollowTab.gameObject.SetActive(true);
        UI_Main.Instance.BuildPanel.TabControl.TabTitles[4].gameObject.SetActive(false);
        if (Singleton<ProjectSchoolNs.FocusNs.FocusManager>.Instance.IsFocusMode)
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
    }

    public override AreaBuilder AreaBuilder => GlobalToolsModule.buildingBuilder;

    public override void Apply()
    {
        var anyNewSites = false;
        // Empty sites are destroyed, and each non-empty site sets anyNewSites.
        foreach (var buildingSite in currentBuilding.buildingSites)
            if (buildingSite.isEmpty)
                buildingSite.Destroy();
            else
                anyNewSites = true;

        // Removes the building only when no non-empty site remains and it occupies no points.
        if (!anyNewSites && currentBuilding.occupyCount == 0)
            Module<MapModule>.Instance.BuildingSubModule.RemoveBuilding(currentBuilding);
        else
        {
            currentBuilding.RefreshSelectionFrame();

            // 直接在沙盒模式中建造
            if (Module<GameModeModule>.Instance.CurGameModeConfig.isSandBox)
                foreach (var buildingSite in currentBuilding.buildingSites.ToArray())
                    if (!buildingSite.isEmpty)
                        try
                        {
                            // Iterates over a copy of the site list, and each failure is logged so
                            // the remaining sites and base.Apply still run.
                            buildingSite.BuildComplete();
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogException(e);
                        }
        }

        base.Apply();
    }

    #region 注册相关

    public void EndDirectly() => Disable();

    public void RegisterChangedBuilding(Building building)
    {
        // Records only the first snapshot of an edit session, because InitReversionData resets it
        // to null. Each point inside the pad is stored with its style ID, or 0 when it has no
        // style.
        if (originalBuildingOccupy == null)
            originalBuildingOccupy = building?.PadInsideArea?.Occupy?
                .Convert(p => (p, building.styleDict?.GetValueOrDefault(p)?.ID ?? 0))
                .ToArray();
    }

    public void RegisterChangedBuildingSite(BuildingSite buildingSite)
    {
        // Sites created during this edit are not keys here and are ignored; they are tracked in
        // newBuildingSites instead.
        if (originalBuildingSites.ContainsKey(buildingSite))
        {
            var t = originalBuildingSites[buildingSite];
            originalBuildingSites[buildingSite] = (t.Occupy, t.PointsToReplace, IsRebuilld: true);
        }
    }

    public void DeleteFurniture(FurnitureInstance furniture)
    {
        if (isEditing)
            deletedFurnitures.Add(new FurnitureData(furniture));
    }

    #endregion

    /// <summary>
    /// Runs these undo steps in order. New sites are cancelled, every rebuilt site runs
    /// RevertPass1, and only then does each run RevertPass2 with its saved arrays. New furniture is
    /// deleted and the saved building points are re-added. Deleted furniture is recreated, and the
    /// ground and wall overrides are restored.
    /// </summary>
    protected override void RevertEdit()
    {
        foreach (var site in newBuildingSites) site.CancelAndDestroy();

        foreach (var (s, (_, _, IsRebuilld)) in originalBuildingSites)
            if (IsRebuilld)
                s.RevertPass1();

        foreach (var ((s, (oldOccupy, oldPointsToReplace, IsRebuilld)), index) in originalBuildingSites.Select((k, i) => (k, i)))
            if (IsRebuilld)
                s.RevertPass2(oldOccupy, oldPointsToReplace);

        foreach (var furniture in newlyCreatedFurnitures) if (!furniture.IsDestroy) Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(furniture, false);

        // Groups the saved points by style ID. For example, points A and B with style 3 and C with
        // style 5 give two calls: [A, B] with style 3 and [C] with style 5.
        if (originalBuildingOccupy != null)
            foreach (var style in originalBuildingOccupy.ConvertArray(pair => pair.Item2).ToHashSet())
                Module<MapModule>.Instance.AddBuildingPoints(currentBuilding, originalBuildingOccupy.Where(pair => pair.Item2 == style).Select(pair => pair.Item1).ToArray(), BuildingSubModule.GetBuildingStyleById(style));

        foreach (var data in deletedFurnitures)
            data.Create();

        // Removes the building when it occupies nothing and had no sites at the start of the edit.
        if (currentBuilding.occupyCount == 0 && !originalBuildingSites.Any())
            Module<MapModule>.Instance.BuildingSubModule.RemoveBuilding(currentBuilding);
        if (!currentBuilding.IsRelease)
            currentBuilding.RefreshSelectionFrame();

        if (currentBuilding != null)
        {
            currentBuilding.SetOverrideGround(originalGroundId);
            currentBuilding.SetOverrideWall(originalWallId);
        }
    }
}
