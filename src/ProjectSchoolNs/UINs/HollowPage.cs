/*
 * Offers every hollow style in StructureStyleTable as a grid cell. Picking a cell, or pressing the
 * add button (which uses the table's first style), puts the hollow digger into add mode with that
 * style. It then opens the hollow build panel and enters build mode. The remove button starts
 * removal and opens the panel without entering build mode.
 */
using Zennerix.Map.Object;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs;

public class HollowPage : BuildDataPartPage<HollowStyle>
{
    [SerializeField]
    HollowStyleUIWidget prefab;
    [SerializeField]
    Button addButtom;
    [SerializeField]
    Button removeButton;

    void Awake()
    {
        addButtom.onClick.AddListener(() =>
        {
            Add(StructureStyleTable.instance.hollowStyles[0]);
        });
        removeButton.onClick.AddListener(Remove);
    }

    /// <summary>
    /// The tab is hidden when the table has no hollow styles.
    /// </summary>
    public override bool NeedDisplay()
    {
        return StructureStyleTable.instance.hollowStyles.Length != 0;
    }

    protected override void OnInitGridView(GridView gridView)
    {
        base.OnInitGridView(gridView);
        // The base wiring of search and click runs first, and cells then use the hollow style
        // widget prefab.
        gridView.SetCellComponentPrefab(prefab);
    }

    protected override void CollectDatas()
    {
        foreach (HollowStyle data in StructureStyleTable.instance.hollowStyles)
        {
            AddData(data);
        }
    }
    protected override bool IsMatchSearch(HollowStyle data, string searchString)
    {
        return false;
    }

    protected override void OnCellClicked(HollowStyle data)
    {
        Add(data);
    }
        
    void Add(HollowStyle style)
    {
        GlobalToolsModule.hollowDigger.StartAdd(style);
        UI_BuildMode_HollowPanel.instance.TryOpen();
        FocusNs.PushBuildModeFC.EnterBuildMode();
    }

    void Remove()
    {
        GlobalToolsModule.hollowDigger.StartRemove();
        UI_BuildMode_HollowPanel.instance.TryOpen();
    }
}
