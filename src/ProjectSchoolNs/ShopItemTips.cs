/*
 * Tooltip that shows an item's name, description, current and original prices with two decimals,
 * and its currency icon, and invokes OnClose when the tooltip object is destroyed.
 */
using Zennerix.GameItemSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ShopItemTips : MonoBehaviour
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Info;
        public TextMeshProUGUI price;
        public TextMeshProUGUI originalPriceGUI;
        public Image currencyIcon;
        
        /// <summary>
        /// Raised from OnDestroy, so listeners learn when the tooltip goes away, whatever destroyed
        /// it.
        /// </summary>
        public System.Action OnClose;
        private GameItem currentItem;
        private float sale;

        public void SetData(GameItem currentItem, float originalPrice, float currentPrice, CurrencyType type)
        {
            this.currentItem = currentItem;
            this.sale = sale;
            Name.text = currentItem.GetName();
            Info.text = currentItem.GetComments();
            price.text = currentPrice.ToString("0.00");
            // The original price is prefixed with the localized label; 12.5 displays as "12.50".
            originalPriceGUI.text = FrameworkNs.Framework.I18nMgr.GetText("原价") + originalPrice.ToString("0.00");
            currencyIcon.sprite = SpriteTable.GetCurrenyTypeIcon(type);
        }

        private void OnDestroy()
        {
            OnClose?.Invoke();
        }
    }
}
