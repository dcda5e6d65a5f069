/*
 * Runs a court-selection dialog for one club widget. SetData stores the widget in a static field
 * and opens a ChooseFurnitureMessageBox. The box lists all of the club's court furniture, with the
 * widget's current courts preselected. Confirming makes the widget's courts match the box's
 * selection and then raises OnComfirm. The build-new button and a click on an empty slot start the
 * furniture builder with an unlocked court template, and any court furniture created during that
 * build is added to the widget. Every handler reads the shared static `current`, so SetData has to
 * run before any of them.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;
using ProjectSchoolNs;

public static class ClubSelectSiteUtility
{
    /// <summary>
    /// Widget being edited. Handlers read it after the box is confirmed or a build ends, so it
    /// stays set until the next SetData.
    /// </summary>
    static ProjectSchoolNs.ClubNs.ClubWidget current;
    
    public static void SetData(ProjectSchoolNs.ClubNs.ClubWidget firstT)
    {
        current = firstT;
        OpenExternalSiteSelectBox();
    }

    /// <summary>
    /// Last box opened. ConfirmSelectBox reads its `selected` collection.
    /// </summary>
    static ProjectSchoolNs.UINs.ChooseFurnitureMessageBox selectBox;
    public static ProjectSchoolNs.UINs.ChooseFurnitureMessageBox OpenExternalSiteSelectBox()
    {
        // courtList is every court furniture of the club. selectedList is the furniture of the
        // widget's current courts and becomes the box's initial selection.
        var courtList = new List<ProjectSchoolNs.WorldNs.FurnitureInstance>();
        var selectedList = new List<ProjectSchoolNs.WorldNs.FurnitureInstance>();
        var clubModule = Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance;
        clubModule.GetClubCourtFurnituresByClub(current.Club.Id, courtList);
        foreach (var item in current.Courts)
        {
            selectedList.Add(item.CurrentFurniture);
        }
        var buttons = new CommonButton.CommonButtonConfig[]
        {
        new CommonButton.CommonButtonConfig(
            Framework.I18nMgr.GetText("新建")
            , BuildNew),
        CommonButton.NewConfigPositive(Framework.I18nMgr.GetText("确定"), ConfirmSelectBox),
        new CommonButton.CommonButtonConfig(Framework.I18nMgr.GetText("取消"))
        };
        // The new-build button is gated by whether any court furniture can be built.
        buttons[0].CanInteract = CheckCanBuildFurniture;
        // Buttons by index: 0 builds a new court, 1 confirms, 2 cancels with no callback.
        var baseBox = ProjectSchoolNs.UINs.CommonMessageBox.NewBox(
            Framework.I18nMgr.GetText("选择场地")
            , null, (Sprite)null
            , buttons
            , true, null, "ChooseFurnitureMessageBox", true, true, 999);
        selectBox = baseBox.GetComponent<ProjectSchoolNs.UINs.ChooseFurnitureMessageBox>();
        var message = Framework.I18nMgr.GetFormartText("选择活动场地", "选择{0}的活动场地", current.organization.GetName());
        selectBox.SetData(courtList, selectedList, baseBox, OnClickEmptyBox, message);
        return selectBox;
    }

    static bool CheckCanBuildFurniture()
    {
        ProjectSchoolNs.WorldNs.Furniture furniture;
        return CheckCanBuildFurniture(out furniture);
    }

    /// <summary>
    /// Walks the configured court ids and keeps the last one that resolves to an unlocked Furniture
    /// template, so later matches overwrite earlier ones: with ids [A, B] both unlocked, B is
    /// returned. An empty list or no unlocked match yields null and false.
    /// </summary>
    static bool CheckCanBuildFurniture(out ProjectSchoolNs.WorldNs.Furniture furniture)
    {
        furniture = null;
        {
            var furnitureModule = Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule;
            var schoolModel = Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance;
            foreach (var item in current.ClubConfig.CourtFurnitureIds)
            {
                if (furnitureModule.TryGetFurnitureTemplate(item, out var temp))
                {
                    var f = temp as ProjectSchoolNs.WorldNs.Furniture;
                    if (f != null && schoolModel.CheckFurnitureIsUnlock(f))
                    {
                        furniture = f;
                    }
                }
            }
        }
        return furniture != null;
    }

    static void BuildNew()
    {
        OnClickEmptyBox();
    }

    static void OnClickEmptyBox()
    {
        ProjectSchoolNs.WorldNs.Furniture furniture;
        // With no unlocked court template this does nothing.
        if (CheckCanBuildFurniture(out furniture))
        {
            // Returns to the main interface so the builder can place the furniture.
            UI_Main.Instance.PopAllStates();//返回主界面
            GlobalToolsModule.furnitureBuilderV2.SetData(furniture, true);
            GlobalToolsModule.furnitureBuilderV2.StartBuild();
            // Handlers are removed before being added, so repeated clicks never leave duplicate
            // subscriptions.
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;
            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnFurniture;
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild += OnEndBuild;
            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture += OnFurniture;
        }
    }

    /// <summary>
    /// Detaches both handlers once the build ends, so later builder sessions no longer add courts
    /// to this widget.
    /// </summary>
    private static void OnEndBuild()
    {
        GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnFurniture;
        GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;
    }

    private static void OnFurniture(ProjectSchoolNs.WorldNs.FurnitureInstance obj)
    {
        if (current == null)
        {
            return;
        }
        var clubModule = Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance;
        // Only furniture that the club module maps to a court of this club is added; anything else
        // is ignored.
        if (clubModule.TryGetClubCourtByFurnitureId(current.Club.Id, obj.InstanceId, out var court))
        {
            current.AddCourt(court);
        }
    }

    public static Action OnComfirm;

    /// <summary>
    /// 确定选择完场地的事件
    /// </summary>
    static void ConfirmSelectBox()
    {
        if (current == null)
        {
            return;
        }
        if (!selectBox)
        {
            return;
        }
        // Add pass: each selected furniture that maps to a court of the club is added to the
        // widget.
        foreach (var item in selectBox.selected)
        {
            var clubModule = Module<ProjectSchoolNs.ClubNs.ClubModule>.Instance;
            if (clubModule.TryGetClubCourtByFurnitureId(current.Club.Id, item.InstanceId, out var court))
            {
                current.AddCourt(court);
            }
        }
        // Remove pass: courts whose furniture is not selected are dropped. It walks backwards so
        // that removing an entry doesn't shift indices still to be visited.
        for (int i = current.Courts.Count - 1; i >= 0; i--)
        {
            if (!selectBox.selected.Contains(current.Courts[i].CurrentFurniture))
            {
                current.RemoveCourt(current.Courts[i]);
            }
        }
        OnComfirm?.Invoke();
    }
}
