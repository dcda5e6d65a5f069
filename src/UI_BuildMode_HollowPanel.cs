/*
 * Manages the hollow-digging mode, which edits the manual holes of every building at once. On each
 * push it hides the building sub-tabs, registers as a delete locker and copies every building's
 * manualHoles. OnUseTool passes the chosen modifier to the hollow digger. RevertEdit writes the
 * copies back, and Disable stops the digger after the base teardown.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions;
using static ProjectSchoolNs.BuildNs.MapBuildModule;
using static FrameworkNs.Framework;

public class UI_BuildMode_HollowPanel : UI_BuildMode_BasePanel
{
    public static UI_BuildMode_HollowPanel instance
    {
        get
        {
            // Returns null when either the main UI or its top state machine is missing.
            if (!UI_Main.Instance)
                return null;
            if (!UI_Main.Instance.UITopSSM)
                return null;
            return UI_Main.Instance.UITopSSM.HollowBuildPanel;
        }
    }

    public override AreaBuilder AreaBuilder => GlobalToolsModule.hollowDigger;

    protected override string modeName => I18nMgr.GetText("镂空建造模式");

    readonly Dictionary<Building, Vector3Int[]> originalHoles = new();

    public override void OnPush()
    {
        base.OnPush();

        title.text = I18nMgr.GetText("镂空");

        // 关闭子标签页.
        UI_Main.Instance.BuildPanel.buildingTabPage.subTabRoot.SetActive(false);

        Module<MapBuildModule>.Instance.RegisterDeleteLocker(this);

        //读取旧数据.
        originalHoles.Clear();
        // The snapshot is rebuilt on every push, so a revert only undoes changes made since this
        // panel was last opened.
        foreach (var building in Module<MapModule>.Instance.BuildingSubModule.buildingDic.Values)
        {
            originalHoles.Add(building, building.manualHoles.ToArray());
        }
        InitReversionData();
    }

    public override void OnPop()
    {
        base.OnPop();

        UI_Main.Instance.BuildPanel.buildingTabPage.subTabRoot.SetActive(true);

        Module<MapBuildModule>.Instance.UnregisterDeleteLocker(this);

        if (Singleton<ProjectSchoolNs.FocusNs.FocusManager>.Instance.IsFocusMode)
            Module<MapModule>.Instance.MapSelecterSubModule.DeSelect();
    }

    protected override void Disable()
    {
        base.Disable();

        GlobalToolsModule.hollowDigger.StopBuild();

        Module<GlobalStateModule>.Instance.ExitState(this);
    }

    protected override void OnUseTool(AreaBuilder.ModifiMode modifier)
    {
        base.OnUseTool(modifier);

        GlobalToolsModule.hollowDigger.UseTool(modifier);
    }

    protected override void RevertEdit()
    {
        foreach (var (b, oldHoles) in originalHoles)
        {
            // Passes the building's current holes with false, then the saved array with true, so
            // the saved holes are applied last.
            b.SetHolesFromAbove(b.manualHoles, false);
            b.SetHolesFromAbove(oldHoles, true);
        }
    }
}
