/*
 * Drives the action panel for one placed furniture instance. SetData must run first: it binds the
 * instance and sets each button's visibility, interactable state and tooltip. The move, clone,
 * sell and add-to-bag buttons hand the instance to the global furniture tools. Selling a furniture
 * that can go to the bag opens a dialog offering to keep it or sell it. Otherwise a confirm/cancel
 * dialog opens. The sell button stays disabled while its dialog is open. LateUpdate keeps the
 * repair and clone buttons' interactable state current each frame.
 */
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FurnitureBuildToolUIWidget : BaseBuildToolPanel
    {
        [SerializeField] private Button moveBtn;
        [SerializeField] private Button sellBtn;
        [SerializeField] private Button addToBagBtn;
        [SerializeField] private Button cloneBtn;

        /// <summary>
        /// Set by SetData; Clone, OnClickSell and OnClickMove return early while it is null.
        /// </summary>
        private FurnitureInstance curFurniture;

        protected override void Awake()
        {
            base.Awake();
            moveBtn.onClick.AddListener(OnClickMove);
            sellBtn.onClick.AddListener(OnClickSell);
            addToBagBtn.onClick.AddListener(OnClickAddToBag);
            // repairButton and repairPriceText come from the base panel.
            repairButton.onClick.AddListener(Repair);
            cloneBtn.onClick.AddListener(Clone);
        }

        /// <summary>
        /// StyleSelection is assigned on both sides of SetData, and OrigDir only after StartBuild,
        /// so the new build copies the instance's style and direction.
        /// </summary>
        private void Clone()
        {
            if (curFurniture == null)
            {
                return;
            }

            GlobalToolsModule.furnitureBuilderV2.StyleSelection = curFurniture.styleSelection;
            GlobalToolsModule.furnitureBuilderV2.SetData(curFurniture.furniture, true);
            GlobalToolsModule.furnitureBuilderV2.StyleSelection = curFurniture.styleSelection;
            GlobalToolsModule.furnitureBuilderV2.StartBuild();
            GlobalToolsModule.furnitureBuilderV2.OrigDir = curFurniture.dir;
        }

        private void Repair()
        {
            curFurniture.Repair(true);
        }

        private void OnClickAddToBag()
        {
            // The item goes to the bag first and is then deleted; the sell option in OnClickSell
            // passes true as the second argument where this passes false.
            curFurniture.AddToBag();
            GlobalToolsModule.mapObjectDeleter.DeleteFurnitureUncheck(curFurniture, false, false);
        }

        public void OnClickSell()
        {
            // The checks run in order: the organization mover must allow a build, an instance must
            // be bound, and CanDelete must pass, with its refusal message shown as a tip.
            if (!GlobalToolsModule.organizationMover.CheckCanStartBuild())
            {
                return;
            }

            if (curFurniture == null)
            {
                Debug.LogError("没有找到家具");
                return;
            }

            if (!curFurniture.CanDelete(out var errorMsg))
            {
                Singleton<UIManager>.Instance.ShowTips(errorMsg);
                return;
            }

            // A broken furniture is removed at once, with no dialog and without re-enabling the
            // sell button.
            if (curFurniture.isBroken)
            {
                GlobalToolsModule.mapObjectDeleter.DeleteFurnitureUncheck(curFurniture, false, false);
                return;
            }

            // Disabled while a dialog is open so it cannot be opened twice. Each choice and the
            // close callback turn it back on, and each first checks that the Unity button still
            // exists.
            sellBtn.interactable = false;

            string string_;
            if (curFurniture.CanPushBag)
            {
                string_ = FrameworkNs.Framework.I18nMgr.GetFormartText("你要如何处理{0}？", "你要如何处理{0}？",
                    curFurniture.furniture.GetFurnitureName());
                CommonMessageBox.NewBox(
                    FrameworkNs.Framework.I18nMgr.GetText("家具将被拆除"), string_,
                    "removeIcon",
                    new[]
                    {
                        CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("收回背包"), () =>
                        {
                            curFurniture.AddToBag();
                            GlobalToolsModule.mapObjectDeleter.DeleteFurnitureUncheck(curFurniture, false,
                                false);
                            if (sellBtn)
                            {
                                sellBtn.interactable = true;
                            }
                        }),
                        CommonButton.NewConfig(FrameworkNs.Framework.I18nMgr.GetText("卖出"), () =>
                        {
                            GlobalToolsModule.mapObjectDeleter.DeleteFurnitureUncheck(curFurniture, true, false);
                            if (sellBtn)
                            {
                                sellBtn.interactable = true;
                            }
                        })
                    }, true, () =>
                    {
                        if (sellBtn)
                        {
                            sellBtn.interactable = true;
                        }
                    }, Priority: 999f);
                return;
            }

            // Furniture that cannot go to the bag gets a confirm/cancel dialog; confirming uses
            // DeleteFurniture rather than the unchecked delete used by the options above.
            string_ = FrameworkNs.Framework.I18nMgr.GetFormartText("拆除家具描述", "你确定要拆除<color=#BE3C00>{0}</color>么，将退还部分建造费用",
                curFurniture.furniture.GetFurnitureName());

            CommonMessageBox.NewBox(
                FrameworkNs.Framework.I18nMgr.GetText("家具将被拆除"), string_,
                "removeIcon",
                new[]
                {
                    CommonButton.NewConfirmConfigNegative(() =>
                        { GlobalToolsModule.mapObjectDeleter.DeleteFurniture(curFurniture, false); }),
                    CommonButton.NewCancelConfig()
                }, false, () =>
                {
                    if (sellBtn)
                    {
                        sellBtn.interactable = true;
                    }
                }, Priority: 999f);
        }

        public void SetData(FurnitureInstance currentFurniture)
        {
            curFurniture = currentFurniture;
            // The add-to-bag button shows only for furniture that can be pushed to the bag.
            addToBagBtn.gameObject.SetActive(curFurniture.CanPushBag);

            //mouse模式下不同位置有不同提示
            bool allowed = curFurniture.CanDrag_(out string refusalReason);
            // The move and sell buttons follow CanDrag_ and CanDelete. Their tooltip shows the
            // action label when allowed and the refusal reason when not.
            moveBtn.interactable = allowed;
            if (moveBtn.TryGetComponent(out ButtonEvent buttonEvent))
            {
                if (allowed)
                {
                    buttonEvent.OverrideTipsText = FrameworkNs.Framework.I18nMgr.GetText("key移动家具", "移动");
                }
                else
                {
                    buttonEvent.OverrideTipsText = refusalReason;
                }
            }


            allowed = curFurniture.CanDelete(out refusalReason);
            sellBtn.interactable = allowed;
            if (sellBtn.TryGetComponent(out buttonEvent))
            {
                if (allowed)
                {
                    buttonEvent.OverrideTipsText = FrameworkNs.Framework.I18nMgr.GetText("key拆除家具", "拆除");
                }
                else
                {
                    buttonEvent.OverrideTipsText = refusalReason;
                }
            }


            // A broken furniture hides move and shows repair. The price is shown negated, so a
            // repair price of 50 reads "-50".
            var isBroken = curFurniture.isBroken;
            moveBtn.gameObject.SetActive(!isBroken);

            repairButton.gameObject.SetActive(isBroken);
            repairPriceText.text = (-currentFurniture.GetRepairPrice()).ToString();
            // Clone is visible only when the furniture is not broken and passes the max-count,
            // unlock and clone checks.
            cloneBtn.gameObject.SetActive(!isBroken &&
                                          Module<MapModule>.Instance.MapFurnitureSubModule.CheckMaxCount(currentFurniture.furniture) &&
                                          Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(currentFurniture.furniture) &&
                                          Module<MapModule>.Instance.MapFurnitureSubModule.CheckCanClone(currentFurniture.furniture));
        }

        public void OnClickMove()
        {
            if (curFurniture == null)
            {
                Debug.LogError("没有找到家具");
                return;
            }

            GlobalToolsModule.furnitureMover.NoMouseOffset();
            GlobalToolsModule.furnitureMover.SetData(curFurniture);
            GlobalToolsModule.furnitureMover.StartBuild();
        }

        private void LateUpdate()
        {
            // A true result from CheckDisaster skips this frame's update.
            if (CheckDisaster())
            {
                return;
            }
            
            // Repair is clickable only on broken furniture, outside a disaster, and when CanRepair
            // passes.
            if (curFurniture.isBroken)
            {
                repairButton.interactable = !Module<DisasterNs.DisasterModule>.Instance.isInDisaster && curFurniture.CanRepair();
            }

            cloneBtn.interactable = true;
        }
    }
}
