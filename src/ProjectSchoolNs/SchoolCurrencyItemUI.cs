/*
 * Displays one currency amount with its icon and can turn the number red each frame while the
 * school holds less than that amount. SetData stores the type and value that LateUpdate compares
 * against SchoolModule's current balance.
 */
using ProjectSchoolNs.SchoolNs;
using System;
using UnityEngine;
using UnityEngine.UI;
using FrameworkNs;
using TMPro;
using ProjectSchoolNs.AssetNs;
namespace ProjectSchoolNs
{
    public class SchoolCurrencyItemUI : MonoBehaviour
    {
        public TextMeshProUGUI countTMP;

        public Image icon;

        public TipsBlock TipsBlock;

        CurrencyType type;

        [NonSerialized]
        public bool redIfInsufficient;

        Color normalColor;

        int value;
        /// <summary>
        /// Caches the serialized text color so SetColor can restore it after showing the bad color.
        /// </summary>
        private void Awake()
        {
            normalColor = countTMP.color;
        }
        public void SetData(CurrencyType type, int value,bool sign = false,bool hideZero = false)
        {
            // A zero amount with hideZero deactivates the object and returns before type and value
            // are stored, so both keep their earlier values; an inactive object also gets no
            // LateUpdate.
            if(value==0 & hideZero)
            {
                this.gameObject.SetActive(false);
                return;
            }
            this.type = type;
            this.value = value;
            this.gameObject.SetActive(true);
            icon.sprite = SpriteTable.GetCurrenyTypeIcon(type);
            // Gold uses the money formatter; every other type uses the general currency formatter.
            countTMP.text = type == CurrencyType.Gold ? TextTable.GetShortMoneyText(value,sign) : TextTable.GetShortCurrencyText(value,sign);
        }
        public void SetData(CurrencyType type, float floatValue, bool sign, bool hideZero)
        {
            // The value is rounded before the zero check, so 0.4 counts as zero and hides;
            // Mathf.RoundToInt rounds halves to even, so 2.5 becomes 2.
            this.value = Mathf.RoundToInt(floatValue);
            if (this.value == 0 & hideZero)
            {
                this.gameObject.SetActive(false);
                return;
            }
            this.type = type;
            this.gameObject.SetActive(true);
            icon.sprite = SpriteTable.GetCurrenyTypeIcon(type);
            countTMP.text = type == CurrencyType.Gold ? TextTable.GetShortMoneyText(this.value, sign) : TextTable.GetShortCurrencyText(this.value, sign);
        }
            private void LateUpdate()
        {
            if (redIfInsufficient)
            {
                // The text turns red when the balance is below the shown amount; an equal balance
                // counts as enough.
                SetColor(Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.GetCurrency(type) < value);
            }
        }
        public void SetColor(bool bad)
        {
            countTMP.color = bad ? ColorPlatteUtil.GlobalTable.KeyColor_bad:normalColor;
        }
    }
}
