/*
 * Shows the box announcing a finished research node. SetData takes the node from the item info,
 * builds a localized title and a message with the colored node name above its comment, and fills
 * the reward area. It then passes these with the node icon to the base implementation; the empty
 * override makes the generic SetData do nothing here. OnProcessButton adds a positive button that
 * runs the stored callback, plus a close button.
 */
using System;
using FrameworkNs;
using Zennerix.School.Subject;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using CydaLin;

namespace ProjectSchoolNs.UINs
{
    public class TechnologyUnlockMessageBox : CommonMessageBox
    {
        [SerializeField] private Transform rewardRoot;

        private Action onConfirm;
        private TechnologyNode node;

        protected override void SetData(string title, string infoMessage, Sprite spite, System.Collections.Generic.IList<CommonButton.CommonButtonConfig> buttonConfig, bool canClose, OnMessageClose onCloseCall)
        {
        }

        public void SetData(TechnologyItemInfo technologyItemInfo,Action onConfirm)
        {
            node = technologyItemInfo.Data;
            this.onConfirm = onConfirm;
            string tileMessage = Framework.I18nMgr.GetText("研究完成");
            // A node named N with comment C gives the colored N on one line and C on the next.
            string infoMessage = $"<color=#148278>{node.GetName()}</color>\n{node.GetComment()}";
            
            var sprite = TechnologyModule.GetIcon(node);
            RefreshRewards();
            base.SetData(tileMessage, infoMessage, sprite, null, true, null);
        }

        private void RefreshRewards()
        {
            // Old blocks are destroyed first, so repeated SetData calls do not stack rewards.
            rewardRoot.DestoryAllChild();
            int count = 0;
            
            // Three sources add blocks in turn: single placeable ids, placeable groups and, when
            // the node asks for it, the game mode's dynamic furniture group for the node's tech
            // level.
            var unlockPlaceable= node.unlockContent.UnlockPlaceable;

            if (unlockPlaceable != null && unlockPlaceable.Length > 0)
            {
                // This early activation is overridden by the final count check, which decides
                // visibility.
                rewardRoot.gameObject.SetActive(true);
                unlockPlaceable= node.unlockContent.UnlockPlaceable;
                int i = 0;
                for (; i < unlockPlaceable.Length; i++)
                {
                    long id = unlockPlaceable[i];
                    var unit = Zennerix.ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>(
                        nameof(TechnologyFurnitureBlock), UILayer.MiddleUI, null);
                    Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var  curfurniture);
                    unit.SetData(curfurniture);
                    // Each block is created through ObjectTable, then moved under rewardRoot
                    // keeping its local layout, with its scale reset to one.
                    unit.transform.SetParent(rewardRoot, false);
                    unit.transform.localScale = Vector3.one;
                    count++;
                }
            }

            if (node.unlockContent.UnlockPlaceableGroup != null)
            {
                for (int i = 0; i < node.unlockContent.UnlockPlaceableGroup.Length; i++)
                {
                    var group = node.unlockContent.UnlockPlaceableGroup[i];
                    // Null group entries are skipped and not counted.
                    if(group==null)continue;
                    var unit = Zennerix.ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>(
                        nameof(TechnologyFurnitureBlock), UILayer.MiddleUI, null);
                    unit.SetData(group);
                    unit.transform.SetParent(rewardRoot, false);
                    unit.transform.localScale = Vector3.one;
                    count++;
                }
            }

            if (node.UseDynamicFurnitrueGroup)
            {
                foreach (var id in Module<GameModeModule>.Instance.buildingStyleGroup
                             .GetFurnitrueGroupByLevel(node.techLevel).Ids)
                {
                    // Id 0 entries in the dynamic group are skipped and not counted.
                    if(id==0)continue;
                    Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out var  curfurniture);
                    var unit = Zennerix.ObjectTable.GetUIDataInstanceComponment<TechnologyFurnitureBlock>(
                        nameof(TechnologyFurnitureBlock), UILayer.MiddleUI, null);
                    unit.SetData(curfurniture);
                    unit.transform.SetParent(rewardRoot, false);
                    unit.transform.localScale = Vector3.one;
                    count++;
                }
            }

            // The root is shown when any block of any kind was added, and hidden otherwise.
            rewardRoot.gameObject.SetActive(count > 0);
        }

        protected override void OnProcessButton(System.Collections.Generic.IList<CommonButton.CommonButtonConfig> buttonConfig)
        {
            // The positive button text is localized, and both buttons are added whatever
            // buttonConfig holds.
            NewButtonPositive(Framework.I18nMgr.GetText("继续研究"), OnConfirm);
            NewCloseButton();
        }

        void OnConfirm()
        {
            onConfirm?.Invoke();
        }
    }
}
