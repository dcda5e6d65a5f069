/*
 * Shows one I_Effect as either a text row with an optional people count or, in IconMode, a number
 * badge, and forwards tooltip requests to the effect. Icon and background are only overwritten
 * when the effect supplies a value, so the previous ones stay otherwise.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class EffectBar : MonoBehaviour, I_Tipsable
    {
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI countText;
        [SerializeField] private Image background;
        public bool IconMode;

        public I_Effect effect;

        public void SetData(I_Effect effect, int peopleCount = 0)
        {
            this.effect = effect;
            // IconMode shows the effect's value in place of its description and people count.
            if (IconMode)
            {
                SetValue(effect.GetValue());
            }
            else
            {
                if (description)
                {
                    description.text = effect.GetText();
                }

                // A count of 0 clears the text; 3 gives "3" followed by the localised people
                // suffix.
                countText.text = peopleCount == 0 ? null : peopleCount + Framework.I18nMgr.GetText("UI人", "人");
            }

            var icon = effect.GetIcon();
            if (icon)
            {
                this.icon.sprite = icon;
            }

            if (background)
            {
                var backgroundColor = effect.GetBackgroundColor();
                // A default colour, all channels zero, means none was supplied and the current
                // background colour is kept.
                if (backgroundColor != default)
                {
                    this.background.color = backgroundColor;
                }
            }
        }

        public void SetValue(int value)
        {
            countText.text = value.ToString();
            // Zero or negative values hide the number entirely.
            countText.gameObject.SetActive(value > 0);
        }

        /// <summary>
        /// Without an effect the bar is not tipsable; the two tooltip methods below assume an
        /// effect has been set.
        /// </summary>
        public bool Tipsable => effect?.Tipsable ?? false;

        public GameObject GetTipsData()
        {
            return effect.GetTipsData();
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            effect.DestoryTipsData(destoryObject);
        }
    }
}
