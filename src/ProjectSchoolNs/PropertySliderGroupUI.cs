/*
 * Shows four category values as rows of icon, number and slider. Each SetData overload builds an
 * items array on first use, then walks it by index. It casts the index to CategoryType or
 * BasePropertyType to pick the icon and the value. The perceptivity-style properties are aliases
 * of the four serialized blocks, so both overload families drive the same rows, in a different
 * order. The array is built only once, so the first overload called fixes which block each index
 * maps to for every later call.
 */
using UnityEngine;
using ProjectSchoolNs.AssetNs;
using UnityEngine.UI;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;
namespace ProjectSchoolNs
{ 
        public class PropertySliderGroupUI:MonoBehaviour
        {
            /// <summary>
            /// Null until the first SetData call builds it.
            /// </summary>
            public PropertySliderBlock[] items { get; private set; }

            public PropertySliderBlock culture;
            public PropertySliderBlock science;
            public PropertySliderBlock arts;
            public PropertySliderBlock sports;
            /// <summary>
            /// These four aliases return the same blocks as arts, science, culture and sports; the
            /// BaseProperty overload orders the rows through them.
            /// </summary>
            public PropertySliderBlock perceptivity => arts ;
            public PropertySliderBlock intelligence => science ;
            public PropertySliderBlock memory => culture;
            public PropertySliderBlock corporeity =>  sports;

            public bool useCategoryColor;
            /// <summary>
            /// Writes each category's value as text and as a slider fill of value / max; for
            /// example, value 30 with max 120 gives a fill of 0.25. It also hides slider targets
            /// and sets categoryType on each block.
            /// </summary>
            public void SetData(SecondProperty properties,float max)
            {
                if (this.items == null)
                { 
                    // The index order here is science, culture, sports, arts, so slot 0 receives
                    // CategoryType value 0 in the loop below, and so on.
                    var items = new PropertySliderBlock[] { science, culture, sports, arts };
                    this.items = items;
                }
                for (int i = 0; i < this.items.Length; i++)
                {
                    CategoryType type = (CategoryType)i;
                    var item = this.items[i];
                    item.categoryType = type;
                    item.icon.sprite = SpriteTable.GetCatgoryIcon(type, SpriteTable.Size.small);
                    var value = properties.GetValueFromType(type);
                    item.valueTMP.text = value.ToString();
                    item.slider.value = value / max;
                    // Unity's bool check skips the deactivation when the slider has no target
                    // assigned; ShowTarget is cleared either way.
                    if (item.slider.target)
                    {
                        item.slider.target.gameObject.SetActive(false);
                    }
                    item.slider.ShowTarget = false;
                    // With useCategoryColor off, the text keeps its serialized color.
                    if (useCategoryColor)
                    {
                        item.valueTMP.color =ColorPlatteUtil.GetCategoryTypeColorInLightBG(type);
                    }
                }
            }
            /// <summary>
            /// Runs the same steps as the SecondProperty overload, for the struct form of the data.
            /// </summary>
            public void SetData(SecondPropertyStruct  properties, float max)
            {
                if (this.items == null)
                {
                    var items = new PropertySliderBlock[] { science, culture, sports, arts };
                    this.items = items;
                }
                for (int i = 0; i < this.items.Length; i++)
                {
                    CategoryType type = (CategoryType)i;
                    var item = this.items[i];
                    item.categoryType = type;
                    item.icon.sprite = SpriteTable.GetCatgoryIcon(type, SpriteTable.Size.small);
                    var value = properties.GetValueFromType(type);
                    item.valueTMP.text = value.ToString();
                    item.slider.value = value / max;
                    if (item.slider.target)
                    {
                        item.slider.target.gameObject.SetActive(false);
                    }
                    item.slider.ShowTarget = false;
                    if (useCategoryColor)
                    {
                        item.valueTMP.color = ColorPlatteUtil.GetCategoryTypeColorInLightBG(type);
                    }
                }
            }
            /// <summary>
            /// Sets only the icons and value text by BasePropertyType; slider fill, targets and
            /// categoryType are left as they were.
            /// </summary>
            public void SetData(BaseProperty properties)
            {
            if (this.items == null)
            {
                // Through the aliases this is arts, science, culture, sports, which differs from
                // the order the other overloads build.
                var items = new PropertySliderBlock[] { perceptivity, intelligence, memory, corporeity };
                this.items = items;
            }
            for (int i = 0; i < this.items.Length; i++)
                {
                BasePropertyType type = (BasePropertyType)i;
                    this.items[i].icon.sprite = SpriteTable.GetBasePropertyIcon(type, SpriteTable.Size.small);
                    this.items[i].valueTMP.text = properties.GetValueFromType(type).ToString();
                }
            }
        }
}
