/*
 * Build-mode panel for procedural structures drawn with the global structure builder. On push it
 * snapshots every existing structure with a copy of its occupied cells and resets the money tally.
 * RevertEdit uses that snapshot to delete structures created since, recreate released ones from
 * their style and old cells, and restore the cells of the rest. The title follows the builder's
 * style through onStyleChanged. Disable stops the builder and leaves the global state.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectSchoolNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Zennerix.Map;
using Zennerix.Map.Object;
using UnityEngine;
using UnityEngine.UI;

public class UI_BuildMode_BridgePanel : UI_BuildMode_BasePanel
{
    /// <summary>
    /// Null when UI_Main or its top state machine is missing.
    /// </summary>
    public static UI_BuildMode_BridgePanel instance
    {
        get
        {
            if (!UI_Main.Instance) { return null; }
            if (!UI_Main.Instance.UITopSSM) { return null; }
            return UI_Main.Instance.UITopSSM.BridgeBuildPanel;
        }
    }

    public override AreaBuilder AreaBuilder => GlobalToolsModule.structureBuilder;
    /// <summary>
    /// Falls back to the generic structure label when the builder has no style.
    /// </summary>
    protected override string modeName
    {
        get
        {
            var structType = Framework.I18nMgr.GetText("结构");
            if (GlobalToolsModule.structureBuilder.Style != null)
            {
                structType = GlobalToolsModule.structureBuilder.Style.nameI18n.GetText();
            }
            return Framework.I18nMgr.GetFormartText("结构编辑提示", "正在编辑{0}", structType);
        }
    }

    /// <summary>
    /// Keys are the structure objects present at push time. Values are copied with ToArray, so
    /// later edits to Occupy don't alter the snapshot.
    /// </summary>
    readonly Dictionary<ProcedureStructure, Vector3Int[]> originalBridges = new Dictionary<ProcedureStructure, Vector3Int[]>();
    public override void OnPush()
    {
        base.OnPush();
        RefreshTitle(GlobalToolsModule.structureBuilder.Style);
        UI_Main.Instance.BuildPanel.buildingTabPage.subTabRoot.SetActive(false);
        var mapModule = Module<MapModule>.Instance;
        var mapBuildModule = Module<MapBuildModule>.Instance;
        // Registered as a delete locker while open and unregistered in OnPop.
        mapBuildModule.RegisterDeleteLocker(this);
        // Removing before adding stops repeated pushes from stacking title handlers.
        GlobalToolsModule.structureBuilder.onStyleChanged -= RefreshTitle;
        GlobalToolsModule.structureBuilder.onStyleChanged += RefreshTitle;

        // Cleared first, so each push records a fresh baseline.
        originalBridges.Clear();
        foreach (var item in mapModule.ProcedureStructureSubModule.structureList)
        {
            originalBridges.Add(item, item.Occupy.ToArray());
        }
        // Runs after the snapshot, so buildMoney counts only changes made during this session.
        InitReversionData();
    }

    private void RefreshTitle(ProcedureStructureStyle obj)
    {
        var structType = "";
        if (GlobalToolsModule.structureBuilder.Style != null)
        {
            structType = GlobalToolsModule.structureBuilder.Style.nameI18n.GetText();
        }

        // Shows an empty title when the builder has no style.
        title.text = Framework.I18nMgr.GetFormartText("key空格占位符", "{0}", structType);
    }

    public override void OnPop()
    {
        base.OnPop();
        var mapBuildModule = Module<MapBuildModule>.Instance;
        UI_Main.Instance.BuildPanel.buildingTabPage.subTabRoot.SetActive(true);
        UI_Main.Instance.BuildPanel.TabControl.TabTitles[4].gameObject.SetActive(false);
        mapBuildModule.UnregisterDeleteLocker(this);
        if (FocusManager.Instance.IsFocusMode)
        {
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
        }
    }

    protected override void Disable()
    {
        base.Disable();
        // Base.Disable runs first, then the builder stops and the global state is exited.
        GlobalToolsModule.structureBuilder.StopBuild();
        Module<GlobalStateModule>.Instance.ExitState(this);
    }

    protected override void OnUseTool(AreaBuilder.ModifiMode modifier)
    {
        base.OnUseTool(modifier);
        GlobalToolsModule.structureBuilder.UseTool(modifier);
    }

    protected override void RevertEdit()
    {
        var mapModule = Module<MapModule>.Instance;
        //移除新建的围栏
        foreach (var item in mapModule.ProcedureStructureSubModule.structureList.ToArray())
        {
            // Structures missing from the snapshot were created during this session and are
            // deleted. The loop walks a ToArray copy, so it stays valid even if Delete removes
            // entries from structureList.
            if (!originalBridges.ContainsKey(item))
            {
                item.Delete();
            }
        }

        foreach (var (fence, poses) in originalBridges)
        {
            // A released structure is rebuilt as a new object with the same style and cells. The
            // snapshot still holds the old key until the next push clears it.
            if (fence.IsRelease)
            {
                //重新创建已经被删除的围栏
                _ = new ProcedureStructure(fence.styleID).AddAreaPoints(poses);
            }
            else
            {
                //修改围栏
                fence.RemoveAreaPoints(fence.Occupy.ToArray());
                // All current cells are removed before the saved ones are added back, so cells
                // both added and removed during the session are undone.
                fence.AddAreaPoints(poses);
            }

        }
    }
}
