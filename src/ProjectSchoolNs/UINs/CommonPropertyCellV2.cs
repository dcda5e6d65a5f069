/*
 * Shows one numeric property as an icon, a slider, a floored value and an optional change counter
 * with an arrow, and supplies tips for it through I_Tipsable. Tips come from, in order of
 * priority, the overwrideGetTips delegate, the OverrideTips string, then the localized
 * tipsTextI18n. SetStaffAbility fills the cell from a staff ability property on a 0–100 range and
 * installs a tips delegate built for that ability.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 通用的属性条
    /// </summary>
    [Serializable]
    public class CommonPropertyCellV2 : MonoBehaviour, I_Tipsable
    {
        public string format = "0";

        public Image Icon;
        public SampleSlider Slider;
        public TextMeshProUGUI ValueCounter;//当前值
        public TextMeshProUGUI lastValueCounter;//与上回合对比值
        public Image arrow;
        [Obsolete("", true)]
        [SerializeField]
        string tipsText;
        public I18nText tipsTextI18n;
        public string OverrideTips { get; set; }
        public Func<GameObject> overwrideGetTips;
        public Action<GameObject> overwrideDestoryTips;
        

        /// <summary>
        /// Disposes a tips object with overwrideDestoryTips when one is set, otherwise with
        /// Helpers.DestroySelf.
        /// </summary>
        public void DestoryTipsData(GameObject destoryObject)
        {
            if (overwrideDestoryTips!=null)
            {
                overwrideDestoryTips?.Invoke(destoryObject);
            }
            else
            {
                Helpers.DestroySelf(destoryObject);
            }

        }

        public GameObject GetTipsData()
        {
            if (overwrideGetTips!=null)
            {
                return overwrideGetTips?.Invoke();
            }
            else
            {
                if (!string.IsNullOrEmpty(OverrideTips))
                {
                    return TipsUtility.GetTextTips(OverrideTips);
                }
                else
                {
                    return TipsUtility.GetTextTips(tipsTextI18n.GetText());
                   
                }
            }
        }


        /// <summary>
        /// True when any of the three sources that GetTipsData draws from is available.
        /// </summary>
        public bool Tipsable
        {
            get
            {
                return tipsTextI18n.IsValid||!string.IsNullOrEmpty(OverrideTips)||overwrideGetTips!=null;
            }
        }


        public void SetValue(float value,
            float? exValue = null,
            float? lastValue = null,
            float? minValue = 0, float? maxValue = 1f,
            bool showMaxValue = false, Sprite icon = null)
        {
            // The icon changes only when a sprite is passed and the Icon image is assigned;
            // otherwise the current sprite stays.
            if (icon != null && Icon != null)
            {
                Icon.sprite = icon;
            }

            if (Slider != null)
            {
                // The slider gets value divided by the range width, e.g. 40 on a 0 to 100 range
                // gives 0.4.
                Slider.value = value / (maxValue.Value - minValue.Value);
            }

            // The current value is floored, so 72.9 shows 72 and -0.5 shows -1.
            ValueCounter.text = Mathf.FloorToInt(value).ToString("0");

            // With a lastValue of zero the counter shows the zero change in the current value's
            // color.
            if (lastValue.HasValue)
            {
                // The change counter is only ever turned on here; a null lastValue leaves it and
                // the arrow exactly as they were.
                lastValueCounter.gameObject.SetActive(true);

                if (  lastValue > 0)//与上回合对比有正向变化
                {
                    // format is applied only to the change counter and adds no plus sign; with the
                    // default "0", a change of 2.6 prints 3.
                    lastValueCounter.text = lastValue.Value.ToString(format);
                    lastValueCounter.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                }
                else if (lastValue < 0)//与上回合对比有负向变化
                {
                    lastValueCounter.text = lastValue.Value.ToString(format);
                    lastValueCounter.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                }
                else
                {
                    lastValueCounter.text = lastValue.Value.ToString(format);
                    lastValueCounter.color = ValueCounter.color;
                }
            }

            if (lastValue.HasValue)
            {
                // The arrow follows the same sign test as the counter color: rise, fall or hold.
                if (lastValue > 0)
                {
                    // 如果属性值上升 显示上升箭头
                    arrow.sprite = SpriteTable.GetSprite("I_Common_icon_StudyGood_00");
                }
                else if (lastValue < 0)
                {
                    // 如果属性值下降 显示下降箭头
                    arrow.sprite = SpriteTable.GetSprite("I_Common_icon_StudyShit_00");

                }
                else
                {
                    // 如果属性值不变 显示保持
                    arrow.sprite = SpriteTable.GetSprite("CompairArrow_Hold");
                }

            }
        }

        public void SetStaffAbility( StaffAbilityType type, FrameworkNs.Property<float> property)
        {
            // The GameObject is renamed after the ability type.
            name = type.ToString();
            Sprite icon = SpriteTable.GetStaffAbilityIcon(type, SpriteTable.Size.small);
            // ex is the modified Value minus the RawValue. lastValue is null, so this call does
            // not update the change counter or the arrow.
            SetValue(property.Value,//value
                property.Value - property.RawValue,//ex
                null,//last
                0, 100,//range小到大
                true,  // show max value
                icon);//icon
            // Each call replaces any earlier tips delegate. The delegate fetches a
            // CommonPropertyTips instance by name on the middle UI layer and fills its title, type
            // label and description for the captured ability type.
            overwrideGetTips = () => {
                var component = Zennerix.ObjectTable.GetUIDataInstanceComponment<CommonPropertyTips>(
                    "CommonPropertyTips", UILayer.MiddleUI);
                component.TitleText.text =  TextTable.StaffAbilityTypeDicText(type);
                component.TypeText.text = FrameworkNs.Framework.I18nMgr.GetText( "基础属性");
                component.DesText.text = TextTable.StaffAbilityTypeDesDicText(type);
                return component.gameObject;
            };
        }
    }

}
