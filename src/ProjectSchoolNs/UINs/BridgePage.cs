/*
 * Build-menu page that lists unlocked procedure-structure styles in a grid of BridgeStyleUIWidget
 * cells. Clicking a style starts placement through the structure builder, opens the bridge build
 * panel and enters build mode. The page is displayed only while at least one such style is
 * unlocked.
 */
using FrameworkNs;
using Zennerix.Map.Object;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class BridgePage : BuildDataPartPage<ProcedureStructureStyle>
    {
        [SerializeField]
        private BridgeStyleUIWidget prefab;

        public override bool NeedDisplay()
        {
            return Module<SchoolModule>.Instance.UnlockprocedureStructure.Count > 0;
        }

        protected override void OnInitGridView(GridView gridView)
        {
            base.OnInitGridView(gridView);
            gridView.SetCellComponentPrefab(prefab);
        }


        protected override void CollectDatas()
        {
            foreach (var styleId in Module<SchoolModule>.Instance.UnlockprocedureStructure)
            {
                // Each unlocked id is resolved to its style through the map module's structure
                // submodule before it is added.
                Module<MapModule>.Instance.ProcedureStructureSubModule.TryGetStyle(styleId, out var style);

                AddData(style);
            }
        }

        protected override bool IsMatchSearch(ProcedureStructureStyle data, string searchString)
        {
            // Search never matches, so the search string filters out every style.
            return false;
        }

        protected override void OnCellClicked(ProcedureStructureStyle data)
        {
            Add(data);
        }

        private void Add(ProcedureStructureStyle style)
        {
            // Placement starts before the bridge panel opens and build mode is entered.
            GlobalToolsModule.structureBuilder.StartAdd(style);
            UI_BuildMode_BridgePanel.instance.TryOpen();
            PushBuildModeFC.EnterBuildMode();
        }

        private void Remove()
        {
            GlobalToolsModule.structureBuilder.StartRemove();
            UI_BuildMode_BridgePanel.instance.TryOpen();
        }
    }
}
