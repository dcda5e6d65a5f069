/*
 * Builds a tips panel that previews what an unlock grants. SetData can first draw a furniture
 * group chosen by tech level. It then draws the main UnlockDataContent into per-category roots,
 * and finally draws each attached content into DLCContentRoot. DrawElement creates one UI block
 * for each id that resolves, per content type, and returns an updated furniture counter that caps
 * furniture blocks at sixteen per pass. A final pass switches each category's container object on
 * only when its root has children.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class UnlockDataContentTips : MonoBehaviour
    {
        public Transform orgRoot;
        public Transform courseRoot;
        public Transform gameItemRoot;
        public Transform managementCoreRoot;
        public Transform buildingStyleRoot;
        public Transform furnitureRoot;
        public Transform functionRoot;
        public Transform  DLCContentRoot;

        public GameObject orgRootObject;
        public GameObject courseRootObject;
        public GameObject gameItemRootObject;
        public GameObject managementCoreRootObject;
        public GameObject buildingStyleRootObject;
        public GameObject furnitureRootObject;
        public GameObject functionObject;
        public GameObject DLCContentObject;

        /// <summary>
        /// techLevel matters only when UseDynamicFurnitrueGroup is true; it is passed unchanged to
        /// the building style group's level lookup.
        /// </summary>
        public void SetData(UnlockDataContent mainContent,List<(I_GameContentSources,UnlockDataContent)> attachcontentList, bool UseDynamicFurnitrueGroup = false, int techLevel = -1)
        {
            // Counts the furniture blocks added so far. The count is carried through the dynamic
            // group and the main content, so both share one cap.
            int elementCountLimit = 0;

            if (UseDynamicFurnitrueGroup)
            {
                // The group comes from the game mode's building style group for techLevel. Its
                // furniture always goes into furnitureRoot.
                var dynamicFurnitrueGroup =
                    Module<GameModeModule>.Instance.buildingStyleGroup.GetFurnitrueGroupByLevel(techLevel);

                
                
                // Ids are walked in order, so once the cap is reached the later ids are the ones
                // dropped.
                foreach (var id in dynamicFurnitrueGroup.Ids)
                {
                    // Ids of 0 are skipped without counting. The cap check runs before each add,
                    // so blocks are added while the count is 0 through 15, which gives sixteen at
                    // most.
                    if(id == 0) continue;
                    if(elementCountLimit > 15) break;
                    Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id,
                        out var furnitureTemplate);
                    // The TryGet return value is not used; a null template marks an id that did
                    // not resolve, and it is skipped without counting.
                    if (furnitureTemplate != null)
                    {
                        TechnologyFurnitureBlock block =
                            ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>(
                                "TechnologyFurnitureBlock2", UILayer.MiddleUI);
                        block.SetData(furnitureTemplate);
                        block.transform.SetParent(furnitureRoot, false);
                        elementCountLimit++;
                    }
                }
                
            }
            

            elementCountLimit = DrawElement(mainContent, elementCountLimit);

            // The reset gives attached content its own sixteen-block furniture cap. All
            // attachments share that cap, because the count carries from one DrawElement call to
            // the next.
            elementCountLimit = 0;
            
            if(attachcontentList != null)
                foreach (var attachcontent in attachcontentList)
                {
                    // Passing DLCContentRoot sends every block from attached content there,
                    // whatever its category.
                    elementCountLimit = DrawElement(attachcontent.Item2, elementCountLimit,DLCContentRoot);
                }

            // This runs after all drawing and overrides the SetActive(true) calls inside
            // DrawElement. A category whose blocks all went to DLCContentRoot therefore ends up
            // hidden.
            orgRootObject.SetActive(orgRoot.childCount != 0);
            courseRootObject.SetActive(courseRoot.childCount != 0);
            gameItemRootObject.SetActive(gameItemRoot.childCount != 0);
            managementCoreRootObject.SetActive(managementCoreRoot.childCount != 0);
            buildingStyleRootObject.SetActive(buildingStyleRoot.childCount != 0);
            furnitureRootObject.SetActive(furnitureRoot.childCount != 0);
            functionObject.SetActive(functionRoot.childCount != 0);
            DLCContentObject.SetActive(DLCContentRoot.childCount != 0);
        }


        /// <summary>
        /// Returns count plus the furniture blocks added here. Organizations, courses, items,
        /// management cores, building styles and functions are drawn without any limit and are not
        /// counted. When rootOverwride is non-null, it replaces every category root as the parent.
        /// </summary>
        int DrawElement(UnlockDataContent content,int count,Transform rootOverwride = null)
        {
            {
                int elementCountLimit = count;

                if (content.UnlockPlaceable != null && content.UnlockPlaceable.Length != 0)
                {
                    furnitureRootObject.gameObject.SetActive(true);
                    foreach (var id in content.UnlockPlaceable)
                    {
                        Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id,
                            out var furnitureTemplate);
                        if (furnitureTemplate != null)
                        {
                            // Here the cap is checked only for templates that resolve, so unknown
                            // ids never end the loop early.
                            if(elementCountLimit > 15)
                                break;
                            TechnologyFurnitureBlock block =
                                ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>(
                                    "TechnologyFurnitureBlock2", UILayer.MiddleUI);
                            block.SetData(furnitureTemplate);
                            // With an override root, furniture from attached content lands under
                            // that root; otherwise it goes under furnitureRoot.
                            block.transform.SetParent(rootOverwride!=null?rootOverwride:furnitureRoot, false);
                            elementCountLimit++;
                        }
                    }
                }
                // Placeable groups share the counter with single placeables, so together they stay
                // within the cap.
                if (content.UnlockPlaceableGroup != null && content.UnlockPlaceableGroup.Length != 0)
                {
                    foreach (var id in content.UnlockPlaceableGroup)
                    {
                        // Group entries are used directly as block data instead of being looked
                        // up, and null entries are skipped.
                        furnitureRootObject.gameObject.SetActive(true);
                        if (id != null)
                        {
                            if(elementCountLimit > 15)
                                break;
                            TechnologyFurnitureBlock block =
                                ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>(
                                    "TechnologyFurnitureBlock2", UILayer.MiddleUI);
                            block.SetData(id);
                            block.transform.SetParent(rootOverwride!=null?rootOverwride:furnitureRoot, false);
                            elementCountLimit++;
                        }
                    }
                }

                if (content.UnlockOrganizationIds != null && content.UnlockOrganizationIds.Length != 0)
                {
                    orgRootObject.gameObject.SetActive(true);
                    foreach (var id in content.UnlockOrganizationIds)
                    {
                        // Organizations use the TryGet return value, and the template is cast to
                        // Organization before binding.
                        if (Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(id, out var org))
                        {
                            TechnologyOrganizationBlock block =
                                ObjectTable.GetUIDataInstanceComponment<TechnologyOrganizationBlock>(
                                    "TechnologyOrgBlock2", UILayer.MiddleUI);
                            block.SetData(org as Organization);
                            block.transform.SetParent(rootOverwride!=null?rootOverwride:orgRoot, false);
                        }
                    }
                }

                if (content.UnlockSubject != null && content.UnlockSubject.Length != 0)
                {
                    courseRootObject.gameObject.SetActive(true);
                    foreach (var id in content.UnlockSubject)
                    {
                        // Courses and game items ignore the TryGet return value and test the out
                        // value for null instead.
                        Module<LessonModule>.Instance.TryGetCourse(id, out var course);
                        if (course != null)
                        {
                            TechnologyCourseBlock block =
                                ObjectTable.GetUIDataInstanceComponment<TechnologyCourseBlock>(
                                    "TechnologyCourseBlock2", UILayer.MiddleUI);
                            block.SetData(course);
                            block.transform.SetParent(rootOverwride!=null?rootOverwride:courseRoot, false);
                        }
                    }
                }

                if (content.UnlockSaleameItem != null && content.UnlockSaleameItem.Length != 0)
                {
                    gameItemRootObject.gameObject.SetActive(true);
                    foreach (var id in content.UnlockSaleameItem)
                    {
                        Module<GameItemModule>.Instance.TryGetGameItemById(id, out var gameItem);
                        if (gameItem != null)
                        {
                            TechnologyGameItemBlock block =
                                ObjectTable.GetUIDataInstanceComponment<TechnologyGameItemBlock>(
                                    "TechnologyGameItemBlock", UILayer.MiddleUI);
                            block.SetData(gameItem);
                            block.transform.SetParent(rootOverwride!=null?rootOverwride:gameItemRoot, false);
                        }
                    }
                }

                // Management cores are looked up as game items and drawn with the same game item
                // block, but under their own root.
                if (content.UnlockManagementCore != null && content.UnlockManagementCore.Length != 0)
                {
                    managementCoreRootObject.gameObject.SetActive(true);
                    foreach (var id in content.UnlockManagementCore)
                    {
                        Module<GameItemModule>.Instance.TryGetGameItemById(id, out var gameItem);
                        if (gameItem != null)
                        {
                            TechnologyGameItemBlock block =
                                ObjectTable.GetUIDataInstanceComponment<TechnologyGameItemBlock>(
                                    "TechnologyGameItemBlock", UILayer.MiddleUI);
                            block.SetData(gameItem);
                            block.transform.SetParent(rootOverwride!=null?rootOverwride:managementCoreRoot, false);
                        }
                    }
                }

                if (content.UnlockBuildingStyle != null && content.UnlockBuildingStyle.Length != 0)
                {
                    buildingStyleRootObject.gameObject.SetActive(true);
                    foreach (var id in content.UnlockBuildingStyle)
                    {
                        // Each building style id is resolved through
                        // BuildingSubModule.GetBuildingStyleById and shown with a furniture block.
                        TechnologyFurnitureBlock block =
                            ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>(
                                "TechnologyFurnitureBlock2", UILayer.MiddleUI);
                        block.SetData(BuildingSubModule.GetBuildingStyleById(id));
                        block.transform.SetParent(rootOverwride!=null?rootOverwride:buildingStyleRoot, false);
                    }
                }


                if (content.UnlockFunctions != null && content.UnlockFunctions.Length != 0)
                {
                    functionObject.SetActive(true);
                    foreach (var f in content.UnlockFunctions)
                    {
                        ValueElementCell_Tips valueElementCell_Tips =
                            ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Tips>("",
                                UILayer.MiddleUI);
                        // Each function adds its GetMessage text as one tips cell.
                        string mes = f.GetMessage();
                        valueElementCell_Tips.SetData(mes);
                        valueElementCell_Tips.transform.SetParent(rootOverwride!=null?rootOverwride:functionRoot,
                            false);
                    }
                }
                // SetData passes this count into the next DrawElement call.
                return elementCountLimit;
            }
        }
    }
}
