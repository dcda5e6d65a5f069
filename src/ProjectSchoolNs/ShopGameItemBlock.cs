/*
 * One shop item card: SetData fills the icon, name, stock count, price and background colour from
 * the item and its Shop, and marks the card new if the shop lists the item as new. Hovering clears
 * that mark in both the card and the shop. Left-clicking reports the item and its base price
 * through OnLeftClick, and the tooltip shows both base and adjusted prices. SetData must run
 * before any pointer or tooltip event, since they use the stored shop and item.
 */
using Zennerix.CommonUI;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 商品UI
    /// </summary>
    public class ShopGameItemBlock : CommonUIElement, I_Tipsable, IPointerDownHandler, IPointerEnterHandler
    {
        public TextMeshProUGUI countGUI;

        public Image ItemIcon;
        public TextMeshProUGUI itemName;

        public Image ItemBG;
        public GameObject newTag;

        public TextMeshProUGUI priceShower;

        private GameItem current;
        private float sale;

        [System.NonSerialized]
        public System.Action<(GameItem, int)> OnLeftClick;

        bool isNew;

        private Shop shop;

        private int price;

        /// <summary>
        /// Consumable means at least one bag function destroys the item on use; a null or empty
        /// function list counts as not consumable.
        /// </summary>
        static bool IsConsumable(GameItem i)
        {
            if (i.FuncationOnPresidentBag == null)
                return false;
            if (i.FuncationOnPresidentBag.Length == 0)
                return false;
            foreach (var f in i.FuncationOnPresidentBag)
            {
                if (f.DestoryItemOnUse)
                    return true;
            }
            return false;
        }

        public void SetData(GameItem item, Shop shop, int count, int price)
        {
            // Base price is floored at 10, so 4 becomes 10; the shown price is that times the shop
            // coefficient, e.g. 25 × 1.2 = 30.
            this.price = Mathf.Max(10, price);
            this.shop = shop;
            isNew = shop.NewItem.value.Contains(item);
            sale = shop.GetPriceCoefficient();
            priceShower.text = TextTable.GlobalTable.CurrencyIconText(shop.useCurrencyType)  + (this.price * sale).ToString();
            current = item;
            ItemIcon.sprite = current.Icon;
            itemName.text = current.GetName();
            countGUI.text = count.ToString();
            // The contraband colour takes precedence over the consumable colour.
            if (current.isContraband)
                ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_contraband;
            else if (IsConsumable(current))
                ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_value;
            else
                ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_other;
            newTag.SetActive(isNew);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if(eventData.button == PointerEventData.InputButton.Left)
            {
                // Reports the floored base price, not the coefficient-adjusted price shown on the
                // card.
                OnLeftClick?.Invoke((current, price));
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (isNew)
            {
                isNew = false;
                newTag.SetActive(isNew);
                shop.NewItem.value.Remove(current);
            }
        }

        public override GameObject GetUIPanel()
        {
            return gameObject;
        }

        public override object GetDataObject()
        {
            return current;
        }

        public GameObject GetTipsData()
        {
            var instance = Zennerix.ObjectTable.GetUIDataInstance("ShopItemTips", UILayer.MiddleUI);
            instance.GetComponent<ShopItemTips>().SetData(current, price, price * sale, shop.useCurrencyType);
            return instance;
        }
    }
}
