/*
 * Build tab page that gives each sub-tab title a red-point node name based on its position. It
 * reports the building and furniture red-point nodes it covers. The page counts as unlocked once
 * any building style is unlocked.
 */
using FrameworkNs;
using System.Collections.Generic;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class BuildingTabPage : BuildTabPage
    {
        public GameObject subTabRoot;

        public FrameworkNs.UINs.TabTitle buildingTab;
        public FrameworkNs.UINs.TabTitle hollowTab;
        public FrameworkNs.UINs.TabTitle bridgeTab;


        public override bool IsUnlock => Module<SchoolModule>.Instance.UnlockBuildingStyles.Count > 0;


        protected override void Awake()
        {
            base.Awake();
            // Only CTabTitle titles receive a node name. The mapping is by position, so reordering
            // the tabs changes which node each one shows.
            for (var i = 0; i < tabControl.TabTitles.Count; i++)
            {
                if (tabControl.TabTitles[i] is CTabTitle tabTitle)
                {
                    tabTitle.RedPointDisplay.FullName = GetRedPointFullName(i);
                }
            }
        }

        private string GetRedPointFullName(int i)
        {
            // Indexes 4 and 5, and any index past 6, get a null name and so no red-point node.
            return i switch
            {
                0 => "Build.Building",
                1 => $"Build.Furniture.{PlaceableBase.UIPanelType.windowsAndDoors}",
                2 => $"Build.Furniture.{PlaceableBase.UIPanelType.stairs}",
                3 => $"Build.Furniture.{PlaceableBase.UIPanelType.roof}",
                4 => null,
                5 => null,
                6 => $"Build.Furniture.{PlaceableBase.UIPanelType.pillar}",
                _ => null
            };
        }

        /// <summary>
        /// The five names added here are the non-null entries of GetRedPointFullName. They are
        /// appended after whatever the base class adds.
        /// </summary>
        protected override void OnGetRedPointFullNames(List<string> fullNames)
        {
            base.OnGetRedPointFullNames(fullNames);
            fullNames.Add("Build.Building");
            fullNames.Add($"Build.Furniture.{PlaceableBase.UIPanelType.windowsAndDoors}");
            fullNames.Add($"Build.Furniture.{PlaceableBase.UIPanelType.stairs}");
            fullNames.Add($"Build.Furniture.{PlaceableBase.UIPanelType.roof}");
            fullNames.Add($"Build.Furniture.{PlaceableBase.UIPanelType.pillar}");
        }
    }
}
