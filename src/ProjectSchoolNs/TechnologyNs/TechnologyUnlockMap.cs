/*
 * Builds reverse lookups from unlockable content ids to the technology node that unlocks them.
 * There are separate dictionaries for organizations, courses, furniture, saleable items with
 * management cores, and building styles. Every entry is written with the indexer, so when two
 * nodes unlock the same id, the node added last wins.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.School.Subject;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.TechnologyNs
{
    public class TechnologyUnlockMap
    {
        /// <summary>
        /// 机构组织
        /// </summary>
        public Dictionary<long, TechnologyNode> UnlockOrganizationDict = new Dictionary<long, TechnologyNode>();

        /// <summary>
        /// 课程
        /// </summary>
        public Dictionary<long, TechnologyNode> UnlockCourseDict = new Dictionary<long, TechnologyNode>();

        /// <summary>
        /// 物品或家具
        /// </summary>
        public Dictionary<long, TechnologyNode> UnlockFurnitureDict = new Dictionary<long, TechnologyNode>();

        /// <summary>
        /// 物品或家具
        /// </summary>
        public Dictionary<long, TechnologyNode> UnlockItemDict = new Dictionary<long, TechnologyNode>();

        /// <summary>
        /// 建筑风格
        /// </summary>
        public Dictionary<int, TechnologyNode> UnlockBuildingStyleDict = new Dictionary<int, TechnologyNode>();

        /// <summary>
        /// Collects everything one node unlocks. That is its own unlockContent, each non-null
        /// content in AttachContent and, when UseDynamicFurnitrueGroup is set, the furniture group
        /// that the current game mode's building style group returns for the node's techLevel.
        /// </summary>
        public void AddTechnologyItem(TechnologyNode technologyNode)
        {
            if (technologyNode.unlockContent != null)
            {
                AddTechnologyItem(technologyNode.unlockContent, technologyNode);
            }

            if (technologyNode.AttachContent != null)
            {
                foreach (var valueTuple in technologyNode.AttachContent)
                {
                    if (valueTuple.Item2 != null)
                    {
                        AddTechnologyItem(valueTuple.Item2, technologyNode);
                    }
                }
            }

            if (technologyNode.UseDynamicFurnitrueGroup)
            {
                var group = Module<GameModeModule>.Instance.buildingStyleGroup
                    .GetFurnitrueGroupByLevel(technologyNode.techLevel);
                foreach (var id in group.Ids)
                {
                    // Id 0 is skipped. Other ids are resolved to a furniture template, and an id
                    // with no template adds nothing.
                    if (id != 0)
                    {
                        Module<MapModule>.Instance.MapFurnitureSubModule
                            .TryGetFurnitureTemplate(id, out PlaceableBase placeable);
                        // Keyed by the template's own Id rather than by the group entry.
                        if (placeable)
                            UnlockFurnitureDict[placeable.Id] = technologyNode;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one content block for node. Each id list may be null, in which case it is skipped.
        /// </summary>
        public void AddTechnologyItem(UnlockDataContent content, TechnologyNode node)
        {
            if (content.UnlockOrganizationIds != null)
                foreach (var v in content.UnlockOrganizationIds)
                {
                    UnlockOrganizationDict[v] = node;
                }

            if (content.UnlockSubject != null)
                foreach (var v in content.UnlockSubject)
                {
                    UnlockCourseDict[v] = node;
                }

            if (content.UnlockPlaceable != null)
                foreach (var v in content.UnlockPlaceable)
                {
                    UnlockFurnitureDict[v] = node;
                }

            if (content.UnlockPlaceableGroup != null && content.UnlockPlaceableGroup.Length > 0)
            {
                // Each group entry is resolved through MapModule to a furniture template, and the
                // furniture dictionary is keyed by that template's Id.
                foreach (var furnitureIdGroup in content.UnlockPlaceableGroup)
                {
                    foreach (var v in furnitureIdGroup.Ids)
                    {
                        Module<MapModule>.Instance.MapFurnitureSubModule
                            .TryGetFurnitureTemplate(v, out PlaceableBase placeable);
                        if (placeable != null && placeable != null)
                            UnlockFurnitureDict[placeable.Id] = node;
                    }
                }
            }

            if (content.UnlockSaleameItem != null)
                foreach (var v in content.UnlockSaleameItem)
                {
                    UnlockItemDict[v] = node;
                }

            // Management cores share UnlockItemDict with saleable items, so an id present in both
            // lists maps to the node written last.
            if (content.UnlockManagementCore != null)
                foreach (var v in content.UnlockManagementCore)
                {
                    UnlockItemDict[v] = node;
                }

            if (content.UnlockBuildingStyle != null)
                foreach (var v in content.UnlockBuildingStyle)
                {
                    UnlockBuildingStyleDict[v] = node;
                }
        }
    }
}
