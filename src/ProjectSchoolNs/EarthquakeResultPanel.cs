/*
 * Turns the map's recorded earthquake damage into a repair list, shows it, and lets the player
 * repair items one at a time or all at once. Each OnEnable rebuilds brokenElements from the broken
 * facilities, broken furniture and hole furniture held by the map's broken-asset submodule. Each
 * entry's OnRepair callback is wired to RepairElement, so the row UI routes single repairs back
 * into this panel. While the panel is enabled it listens for money changes to keep the total cost,
 * its colour, the warning and the repair-all button in step with the school's money. The panel
 * pops its own state once nothing is left to repair.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class EarthquakeResultPanel : UIPanelBase
    {
        [SerializeField] private Transform brokenRoot;
        [SerializeField] private BrokenElementUI brokenElementUIPrefab;
        [SerializeField] private Button repairAllBtn;
        [SerializeField] private TMP_Text repairMoneyTxt;
        [SerializeField] private GameObject warningGameObject;

        /// <summary>
        /// Row widgets are created lazily on the first RefreshView and reused on later enables.
        /// </summary>
        private SimpleElementContainer<BrokenElementUI> brokenElementUIs;
        /// <summary>
        /// Shared state for every method here: the entries still unrepaired. It is rebuilt from
        /// scratch on each OnEnable, so entries from an earlier opening are not kept.
        /// </summary>
        private List<BrokenElement> brokenElements;

        protected override void Awake()
        {
            base.Awake();
            // The button field is optional at this point, but UpdateMoney later sets its
            // interactable flag without a check.
            if (repairAllBtn)
            {
                repairAllBtn.onClick.AddListener(OnClickRepairAll);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            var mapBrokenAssetSubModule = Module<MapModule>.Instance.brokenAssetSubModule;
            // Order of insertion sets display order: facilities first, then broken furniture, then
            // holes.
            brokenElements = new List<BrokenElement>();
            foreach (var org in mapBrokenAssetSubModule.brokenOrgs)
            {
                var element = new BrokenElement
                {
                    Type = BrokenElement.BrokenTargetType.Facility,
                    Organization = org,
                    OnRepair = RepairElement
                };
                brokenElements.Add(element);
            }

            foreach (var furnitureInstance in mapBrokenAssetSubModule.brokenFurnitures)
            {
                var element = new BrokenElement
                {
                    Type = BrokenElement.BrokenTargetType.Furniture,
                    FurnitureInstance = furnitureInstance,
                    OnRepair = RepairElement
                };
                brokenElements.Add(element);
            }

            foreach (var furnitureInstance in mapBrokenAssetSubModule.holeFurnitures)
            {
                var element = new BrokenElement
                {
                    Type = BrokenElement.BrokenTargetType.Hole,
                    FurnitureInstance = furnitureInstance,
                    OnRepair = RepairElement
                };
                brokenElements.Add(element);
            }

            // The view must be filled before UpdateMoney; both read the same freshly built list.
            RefreshView();
            UpdateMoney();
            // 钱量变动
            Module<SchoolModule>.Instance.onMoneyChange += OnMoneyChanged;
        }

        protected override void OnDisable()
        {
            // Removing the handler again after OnClickRepairAll has already removed it is a no-op
            // for C# events.
            Module<SchoolModule>.Instance.onMoneyChange -= OnMoneyChanged;
            base.OnDisable();
        }

        private void RefreshView()
        {
            if (brokenElementUIs == null)
            {
                brokenElementUIs = new SimpleElementContainer<BrokenElementUI>(brokenElementUIPrefab, brokenRoot);
            }

            // The scope hands out one row per TakeOne; the using block ends the pass, so rows not
            // taken this time are handled by the container rather than left showing old data.
            using (var scope = brokenElementUIs.InitVisibleElementByScope())
            {
                foreach (var brokenElement in brokenElements)
                {
                    var element = scope.TakeOne();
                    element.SetData(brokenElement);
                }
            }
        }


        private void OnMoneyChanged(int changed, MoneyUseType type)
        {
            UpdateMoney();
        }

        // 更新修理总价和按钮
        private void UpdateMoney()
        {
            // Total cost is the sum of every remaining entry's NeedMoney; an empty list gives 0,
            // which any non-negative balance covers.
            var allRepairCost = 0;
            foreach (var brokenElement in brokenElements)
            {
                allRepairCost += brokenElement.NeedMoney;
            }

            // Example: costs 100 and 250 give 350; with money 300 the text turns bad-coloured, the
            // warning shows and the button is disabled. With money 350 the check passes because it
            // uses >=.
            var enoughMoney = Module<SchoolModule>.Instance.money >= allRepairCost;
            repairMoneyTxt.text = TextTable.GetMoneyText(allRepairCost);
            repairMoneyTxt.color = enoughMoney ? ColorPlatteUtil.GlobalTable.KeyColor_good : ColorPlatteUtil.GlobalTable.KeyColor_bad;
            if (enoughMoney)
            {
                warningGameObject.SetActive(false);
            }
            else
            {
                warningGameObject.SetActive(true);
            }

            repairAllBtn.interactable = enoughMoney;
        }

        private void OnClickRepairAll()
        {
            Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("修复完毕", "修复完毕"));
            // Rows are hidden first; the handler is then detached so money events raised by the
            // repairs below do not call UpdateMoney on a list being emptied.
            brokenElementUIs.HideAll();
            // 屏蔽刷新金钱
            Module<SchoolModule>.Instance.onMoneyChange -= OnMoneyChanged;
            // Floor levels whose nav mesh needs rebuilding. A set means each level is rebuilt once
            // however many holes share it: holes at y=2 and y=2 plus one at y=3 with offsets {0,1}
            // give {2,3,4} and three rebuilds.
            var holes = new HashSet<int>(); // 孔洞层级
            foreach (var brokenElement in brokenElements)
            {
                switch (brokenElement.Type)
                {
                    case BrokenElement.BrokenTargetType.Furniture:
                        brokenElement.FurnitureInstance.Repair(true);
                        break;
                    case BrokenElement.BrokenTargetType.Facility:
                        brokenElement.Organization.Repair(true);
                        break;
                    case BrokenElement.BrokenTargetType.Hole:
                        Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(brokenElement.FurnitureInstance, true);
                        // With the override flag set, only pos.y plus each listed offset is
                        // rebuilt; pos.y itself is added only if an offset of 0 is listed.
                        if (brokenElement.FurnitureInstance.furniture.useOverwridUpdateNavMeshFloor)
                        {
                            foreach (var homeNavMeshOverwridFloor in brokenElement.FurnitureInstance.furniture.overwridUpdateNavMeshFloor)
                            {
                                holes.Add(brokenElement.FurnitureInstance.pos.y + homeNavMeshOverwridFloor);
                            }
                        }
                        else
                        {
                            holes.Add(brokenElement.FurnitureInstance.pos.y);
                        }

                        break;
                }

                brokenElement.Release();
            }

            // Nav mesh rebuilds run after every entry is processed, so each level is rebuilt with
            // all its holes already deleted.
            if (holes.Count > 0)
            {
                foreach (var hole in holes)
                {
                    Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(hole);
                }
            }

            // The list is emptied before the state pops, so a later UpdateMoney over it totals
            // zero.
            brokenElements.Clear();
            PopState();
        }

        /// <summary>
        /// 修复建筑
        /// </summary>
        /// <param name="brokenElement"></param>
        private void RepairElement(BrokenElement brokenElement)
        {
            // Remove returning false means the entry is no longer in the current list, such as a
            // second click on an entry already repaired; it is then ignored rather than repaired
            // twice.
            if (!brokenElements.Remove(brokenElement))
            {
                return;
            }

            switch (brokenElement.Type)
            {
                case BrokenElement.BrokenTargetType.Furniture:
                    brokenElement.FurnitureInstance.Repair(true);
                    break;
                case BrokenElement.BrokenTargetType.Facility:
                    brokenElement.Organization.Repair(true);
                    break;
                case BrokenElement.BrokenTargetType.Hole:
                    Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(brokenElement.FurnitureInstance, true);
                    // Unlike repair-all, a single hole repair rebuilds each affected nav mesh
                    // level immediately, one call per offset.
                    if (brokenElement.FurnitureInstance.furniture.useOverwridUpdateNavMeshFloor)
                    {
                        foreach (var homeNavMeshOverwridFloor in brokenElement.FurnitureInstance.furniture.overwridUpdateNavMeshFloor)
                        {
                            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(brokenElement.FurnitureInstance.pos.y + homeNavMeshOverwridFloor);
                        }
                    }
                    else
                    {
                        Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(brokenElement.FurnitureInstance.pos.y);
                    }

                    break;
            }

            brokenElement.Release();


            // The panel stays open while entries remain and closes itself when the last one is
            // repaired.
            if (brokenElements.Count > 0)
            {
                RefreshView();
            }
            else
            {
                PopState();
            }
        }
    }
}
