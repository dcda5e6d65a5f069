/*
 * Fills an item detail card from a GameItem template: name, comments, sale-type icon and label,
 * price, self-use effect lines and the furniture the item needs. An optional Organization changes
 * two things. Its SchoolStoreModule scales the price, and its room's furniture decides whether
 * each requirement row is tinted good or bad. Without an organization every row counts as good.
 * The instance and stack overloads resolve to the template before the work is done, and OnClose
 * fires when the card is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectSchoolNs;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.GameItemSystem
{
    public class GameItemCardTips : MonoBehaviour
    {
        /// <summary>
        /// Static slot for a tip; SetData destroys the GameObject it refers to whenever it is set.
        /// </summary>
        public static GameItemTips current;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Info;
        [SerializeField] private TextMeshProUGUI priceText;
        [SerializeField] private TextMeshProUGUI typeText;
        [SerializeField] private Image TypeImg;
        [SerializeField] private GameObject effGo;
        [SerializeField] private TextMeshProUGUI effTxt;
        [SerializeField] private GameObject conditionGo;
        [SerializeField] private GameObject priceRoot;
        [SerializeField] private GameObject typeRoot;
        [SerializeField] private Transform conditionRoot;
        [SerializeField] private TextMeshProUGUI conditionText;
        [SerializeField] private SimpleContentUI saleElement;
        [SerializeField] private GameObject priceCardRoot;



        public Action OnClose;


        /// <summary>
        /// 当前物品
        /// </summary>
        private GameItemInstance currentItem;

        /// <summary>
        /// 当前物品模板
        /// </summary>
        private GameItem currentItemTemplete;
        /// <summary>
        /// 模板的售货条件家具
        /// </summary>
        private SimpleElementContainer<SimpleContentUI> saleElements;
        /// <summary>
        /// An invalid stack leaves the card as it was.
        /// </summary>
        public void SetData(ItemStack itemStack)
        {
            if (!itemStack.IsValid) {
                return;
            }
            SetData(itemStack.GameItem);
        }


        /// <summary>
        /// The optional organization changes only the price and the tint of the furniture rows.
        /// </summary>
        public void SetData(GameItem item, Organization organization = null)
        {
            if(current != null)
            {
                Helpers.DestroySelf(current.gameObject);
            }
            currentItemTemplete = item;
            Name.text = item.GetName();
            Info.text = item.GetComments();
            TypeImg.sprite = SpriteTable.GetItemSaleTypeIcon(item.type);
            {
                // The type label gets the sale-type text after a full-width colon when that text
                // is non-empty, and shows the bare prefix otherwise.
                if (TextTable.gameItemSaleTypeText(item.type) != "")
                {
                    typeText.text = FrameworkNs.Framework.I18nMgr.GetText("商品") + "：" +
                                    TextTable.gameItemSaleTypeText(item.type);
                }
                else
                {
                    typeText.text = FrameworkNs.Framework.I18nMgr.GetText("商品");
                }
            }
            if (priceText)
            {
                int price = item.FinalSalesPrice;

                if (organization
                    && organization.TryGetModule<SchoolStoreModule>(out SchoolStoreModule module))
                {
                    // The store factor is applied and rounded up, so a price of 10 with a factor
                    // of 0.85 becomes 8.5 and is shown as 9.
                    price = Mathf.CeilToInt(price * module.finalPriceFactor);
                }
                priceText.text = "￥" + price;

            }

            // Manager-function items hide the price card.
            if(priceCardRoot!=null)
                priceCardRoot.SetActive(!item.isManagerFunction);

            // effGo is touched only when the item has self-use functions, so otherwise it keeps
            // its previous active state.
            if (effGo && item.selfUseFuncation.IsNotNullOrEmpty())
            {
                // Every function appends its lines to one pooled list, which the using scope gives
                // back when the block ends; the lines are joined with newlines.
                using var strUsage = CollectionPool.GetCollectionScope<List<string>>();
                foreach (var funcation in item.selfUseFuncation)
                {
                    funcation.GetEffect(strUsage.Collection);
                }
                if (strUsage.HasItem)
                {
                    effGo.SetActive(true);
                    effTxt.text = string.Join('\n',strUsage.Collection);
                }
                else
                {
                    effGo.SetActive(false);
                }
            }

      

            if (item.requiredFurnitureIds.IsNotNullOrEmpty())
            {
                // The container is created once and reused across calls.
                saleElements ??= new SimpleElementContainer<SimpleContentUI>(saleElement,conditionRoot);
                using (SimpleElementContainer<SimpleContentUI>.InitElementScope temp = saleElements.InitVisibleElementByScope())
                {
                    foreach (var id in item.requiredFurnitureIds)
                    {
                        // Ids that don't resolve, or that resolve to a placeable which isn't a
                        // Furniture, get no row.
                        if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id, out PlaceableBase furnitureTempt))
                        {
                            if(furnitureTempt is Furniture furniture)
                            {
                                SimpleContentUI ui = temp.TakeOne();
                                ui.Text.text = furniture.GetFurnitureName();
                                
                                // A row is good when the organization's room holds an instance of
                                // that furniture, and rows are always good without an
                                // organization; both tints use alpha 0.8.
                                bool good = true;
                                if (organization)
                                {
                                    good = organization.MapFacility.Room.FurnitureInstances.Any(t =>
                                        t.furniture == furniture);
                                }

                                ui.Bg.color = good
                                    ? ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_good, 0.8f)
                                    : ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_bad, 0.8f);
                                ui.Icon.sprite = furniture.icon;
                            }
                        }
                    }
                    // The condition group is shown whenever the id list is non-empty, even if no
                    // row was added.
                    conditionGo.SetActive(true);
                }
            }
            else
            {
                conditionGo.SetActive(false);
            }

            // Manager-function items also hide the effect and type sections and use a different
            // caption for the requirement list.
            if (item.isManagerFunction)
            {
                effGo.SetActive(false);
                typeRoot.SetActive(false);
                conditionText.text = FrameworkNs.Framework.I18nMgr.GetText("设施内需要建造");
            }
            else
            {
                conditionText.text = FrameworkNs.Framework.I18nMgr.GetText("售卖条件");
            }
        }
        
        
        

        public void SetData(GameItemInstance currentItem, Organization organization = null)
        {
            SetData(currentItem.template, organization);
        }

        /// <summary>
        /// OnClose fires only on destruction, not when the card's data changes.
        /// </summary>
        private void OnDestroy()
        {
            OnClose?.Invoke();
        }
    }
}
