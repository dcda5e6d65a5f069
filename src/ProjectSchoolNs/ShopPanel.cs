/*
 * Shows one Shop: its faction name and icons, its price markup, the player's balance in the shop's
 * currency, and one clickable block for each stocked item. SetData stores the shop and builds
 * everything through RefreshData. Clicking a block runs OnClickItem, which checks funds and stock
 * and then opens a BuyItemMessageBox. That box's confirm callback calls Shop.BuyItem, rebuilds the
 * item list through RefreshData, and shows a success message chosen by the item's kind. Update
 * reads shop.Relation on every frame while stakeSlider is set, to drive the relation slider, text,
 * tip and icon, so shop has to be assigned through SetData before that.
 */
using System;
using System.Linq;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ShopPanel : UIPanelBase
    {
        public TextMeshProUGUI     ForceName;
        public TextMeshProUGUI     description;
        public TextMeshProUGUI     priceOffset;
        public Slider              stakeSlider;
        public TextMeshProUGUI     stakeText;
        public Image               stakeIcon;
        public TipsBlock           stakeTips;
        public Image               icon;
        public Image               BG;
        public Image               ownerIcon;
        /// <summary>
        /// The shop on display; RefreshData, Update and OnClickItem all read it through this field.
        /// </summary>
        public Shop                shop;
        public SchoolCurrencyItemUI money;
        public RectTransform       ItemRoot;
        /// <summary>
        /// Holds the most recently opened purchase box. The confirm callback reads BuyCount through
        /// this field when it runs, not when the box is created, so the amount bought is whatever
        /// the player chose in the box.
        /// </summary>
        BuyItemMessageBox          buyItemMessageBox;

        public void SetData(Shop shop)
        {
            this.shop = shop;
            RefreshData(shop);
        }
        /// <summary>
        /// Rebuilds all content from scratch. It is called from SetData and again after each
        /// purchase; in both cases the parameter is the same object as this.shop, which is why the
        /// two are used interchangeably below.
        /// </summary>
        void RefreshData(Shop shop)
        {
            ForceName.text = shop.GetforceName;
            icon.sprite    = this.shop.GetforceIcon;
            BG.sprite      = this.shop.GetforceBG;
            ownerIcon.sprite = this.shop.GetforceBossIcon;
            // The coefficient is shown as a signed percentage change. For example, 1.15 gives
            // (0.15 * 100) = "15.00%" and 0.9 gives "-10.00%".
            priceOffset.text =
                ((shop.GetPriceCoefficient() - 1f) * 100f).ToString("0.00") +
                "%";
            money.SetData(shop.useCurrencyType,
                          Module<SchoolModule>.Instance.GetCurrency(shop.useCurrencyType));
            // Old blocks are destroyed first so that repeated refreshes after purchases don't
            // stack duplicate blocks and click handlers.
            Helpers.DestroyAllChild(ItemRoot);
            // CurrentItem and CurrentItemCount are parallel lists read by the same index i. An
            // entry gets no block if its item is null, if it has no SellItemDict entry, or if its
            // count is 0.
            for (int i = 0; i < shop.CurrentItem.value.Count; i++)
            {
                var gameItem = shop.CurrentItem.value[i];
                if (gameItem && shop.SellItemDict.TryGetValue(
                        gameItem.Id,
                        out BigMapShopItemV2 item))
                {
                    if (shop.CurrentItemCount.value[i] == 0) continue;
                    var block =
                        ObjectTable.GetUIDataInstanceComponment<
                            ShopGameItemBlock>(
                            "ShopGameItemBlock",
                            UILayer.MiddleUI, ItemRoot);
                    // The block gets the unscaled GetPrice. OnClickItem receives an (item, price)
                    // tuple from the block and multiplies that price by GetPriceCoefficient for
                    // its fund check.
                    block.SetData(gameItem, shop,
                                  shop.CurrentItemCount.value[i],
                                  item.GetPrice);
                    block.OnLeftClick += OnClickItem;
                }
            }
        }

        /// <summary>
        /// Picks the first stake level whose maxStake is greater than the current relation, so the
        /// levels are read in configured order. For example, with maxStake values 30, 60 and 100
        /// and a relation of 45, the 60 level is chosen. LINQ First throws
        /// InvalidOperationException if no level qualifies.
        /// </summary>
        void Update()
        {
            if (stakeSlider != null)
            {
                var level = Module<OtherForcesModule>
                             .Instance.config.stakeLevels.First(
                                  l => l.maxStake > shop.Relation);
                stakeSlider.value = shop.Relation;
                // The null-coalescing operator turns a null result from Percent into an empty
                // label.
                stakeText.text =
                    ProjectSchoolNs.UtilitiesNs.TextUtil.Percent(shop
                             .Relation) ??
                    "";
                // The tip text is formatted with the chosen level's localized name as its single
                // argument.
                stakeTips.OverrideTipsData =
                    FrameworkNs.Framework.I18nMgr.GetFormartText(
                        "势力好感度tips", "好感度\n当前好感度：<color=#DC5A5A>{0}</color>",
                        level.textI18n.GetText());
                stakeIcon.sprite = SpriteTable.GetSprite(level.icon);
            }
        }

        /// <summary>
        /// The fund check covers one unit at the scaled price. For example, a price of 100 with a
        /// coefficient of 1.2 needs a balance of at least 120; the quantity is picked later in the
        /// box.
        /// </summary>
        void OnClickItem((GameItem item, int price) obj)
        {
            string title =
                FrameworkNs.Framework.I18nMgr
                         .GetText("购买");
            if (Module<SchoolModule>.Instance.GetCurrency(shop.useCurrencyType) <
                obj.price * shop.GetPriceCoefficient())
            {
                Singleton<UIManager>.Instance.ShowTips(
                    FrameworkNs.Framework.I18nMgr.GetText("金额不足，无法购买"));
                return;
            }

            // Starts at 1 and takes the count of the last list entry holding the same item. If the
            // item is no longer listed, the value stays 1.
            int currentStock = 1;
            for (int i = 0; i < shop.CurrentItem.value.Count; i++)
            {
                if (shop.CurrentItem.value[i] == obj.item)
                {
                    currentStock = shop.CurrentItemCount.value[i];
                }
            }
            // An item that is sold out shows a tip and opens no box.
            if (currentStock == 0)
            {
                Singleton<UIManager>.Instance.ShowTips(
                    FrameworkNs.Framework.I18nMgr.GetText("这个物品没有库存了"));
                return;
            }
            // The box is created from the "BuyItemMessageBox" template and cast to that type; it
            // gets a positive confirm button and a plain cancel button.
            buyItemMessageBox =
                (BuyItemMessageBox)CommonMessageBox.NewBox(
                    title, "",
                    obj.item.Icon,
                    new CommonButton.CommonButtonConfig[]
                    {
                        new CommonButton.CommonButtonConfig(
                            FrameworkNs.Framework.I18nMgr.GetText("确认"),
                            () =>
                            {
                                var item = obj.item;
                                // Buys the chosen count, then rebuilds the list so counts and
                                // sold-out entries update.
                                shop.BuyItem(item,
                                             buyItemMessageBox.BuyCount);
                                // A failure while rebuilding is only logged, so the success
                                // message below still appears after the purchase has gone through.
                                try
                                {
                                    RefreshData(shop);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }

                                // The message is picked by the first matching kind, in this order:
                                // uniform part or part group, management module, saleable goods,
                                // then add-to-bag unlock behaviours. Each message names the item
                                // and the count bought.
                                string mes = "";
                                if (item is CharacterPart cat)
                                {
                                    mes = FrameworkNs.Framework.I18nMgr
                                                    .GetFormartText(
                                                         "购买制服",
                                                         "已购买<color=#DC5A5A>{0}x{1}</color>,可在班级制服编辑面板中切换。",
                                                         obj.item.GetName(),
                                                         buyItemMessageBox
                                                            .BuyCount);
                                }
                                else if (item is CharacterPartGroup catg)
                                {
                                    mes = FrameworkNs.Framework.I18nMgr
                                                    .GetFormartText(
                                                         "购买制服",
                                                         "已购买<color=#DC5A5A>{0}x{1}</color>,可在班级制服编辑面板中切换。",
                                                         obj.item.GetName(),
                                                         buyItemMessageBox
                                                            .BuyCount);
                                }
                                else if (item.isManagerFunction)
                                {
                                    mes = FrameworkNs.Framework.I18nMgr
                                                    .GetFormartText(
                                                         "购买管理模块",
                                                         "已购买<color=#DC5A5A>{0}x{1}</color>,可在管理部门使用。",
                                                         obj.item.GetName(),
                                                         buyItemMessageBox
                                                            .BuyCount);
                                }
                                else if (item.saleable)
                                {
                                    mes = FrameworkNs.Framework.I18nMgr
                                                    .GetFormartText(
                                                         "购买可售卖商品",
                                                         "已购买<color=#DC5A5A>{0}x{1}</color>,可在店铺内出售。",
                                                         obj.item.GetName(),
                                                         buyItemMessageBox
                                                            .BuyCount);
                                }
                                else if (item.behaviour != null)
                                {
                                    // Every behaviour is checked, so when several unlock triggers
                                    // match, the last one's message wins.
                                    foreach (var behaviour in
                                            item.behaviour)
                                    {
                                        if (behaviour is TriggerOnAddBag
                                            trigger)
                                        {
                                            if (trigger.onAddBagTrigger
                                                        is
                                                        UnlockBuildingStyle)
                                            {
                                                mes = FrameworkNs.Framework
                                                   .I18nMgr
                                                   .GetFormartText(
                                                        "购买建筑样式",
                                                        "已购买<color=#DC5A5A>{0}x{1}</color>,可在建筑建造面板中建造。",
                                                        obj.item.GetName(),
                                                        buyItemMessageBox
                                                           .BuyCount);
                                            }

                                            if (trigger.onAddBagTrigger
                                                        is UnlockFurnitureEvent
                                               )
                                            {
                                                mes = FrameworkNs.Framework
                                                   .I18nMgr
                                                   .GetFormartText(
                                                        "购买家具",
                                                        "已购买<color=#DC5A5A>{0}x{1}</color>,可在家具建造面板中建造。",
                                                        obj.item.GetName(),
                                                        buyItemMessageBox
                                                           .BuyCount);
                                            }

                                            if (trigger.onAddBagTrigger
                                                        is UnlockCloth)
                                            {
                                                mes = FrameworkNs.Framework
                                                   .I18nMgr
                                                   .GetFormartText(
                                                        "购买制服",
                                                        "已购买<color=#DC5A5A>{0}x{1}</color>,可在班级制服编辑面板中切换。",
                                                        obj.item.GetName(),
                                                        buyItemMessageBox
                                                           .BuyCount);
                                            }

                                            if (trigger.onAddBagTrigger
                                                        is UnlockSuit)
                                            {
                                                mes = FrameworkNs.Framework
                                                   .I18nMgr
                                                   .GetFormartText(
                                                        "购买制服",
                                                        "已购买<color=#DC5A5A>{0}x{1}</color>,可在班级制服编辑面板中切换。",
                                                        obj.item.GetName(),
                                                        buyItemMessageBox
                                                           .BuyCount);
                                            }
                                        }
                                    }
                                }

                                // Any item that matched no kind above gets the general message
                                // pointing to the principal's bag.
                                if (string.IsNullOrEmpty(mes))
                                {
                                    mes = FrameworkNs.Framework
                                                   .I18nMgr
                                                   .GetFormartText(
                                                        "购买物品",
                                                        "已购买<color=#DC5A5A>{0}x{1}</color>,可在校长背包内查看和使用。",
                                                        obj.item.GetName(),
                                                        buyItemMessageBox
                                                           .BuyCount);
                                }
                            
                                // The result is shown in a soft message box with a fixed shop icon
                                // sprite.
                                CommonMessageBox
                                   .NewSoftMessageBoxV2(
                                        FrameworkNs.Framework
                                                 .I18nMgr
                                                 .GetText("购买成功", "购买成功"),
                                        mes,
                                        SpriteTable.GetSprite(
                                             "OrgIcon_small_chaoshi"), null,
                                        "CommonSoftMessageBoxV2");
                            }) { templete = "CommonButtonPositive" },
                        new CommonButton.CommonButtonConfig(
                            FrameworkNs.Framework.I18nMgr
                                     .GetText("取消"))
                    },
                    true, null, "BuyItemMessageBox");
            // Filled after creation with the item, the shop, the stock found above and the price
            // from the block.
            buyItemMessageBox.SetBuyItemData(obj.item, shop, currentStock,
                                             obj.price);
        }
    }
}
