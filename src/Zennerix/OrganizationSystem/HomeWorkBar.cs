/*
 * Shows and edits a class's homework amount through a 0 to 100 whole-number slider, a text label
 * for one of five bands, and a matching emote sprite. SetData stores the class, draws the current
 * state, then hooks the slider so user changes go to Class.SetHomeWorkCount and are redrawn from
 * the class's stored value.
 */
using ProjectSchoolNs.OrganizationalNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Zennerix.OrganizationSystem
{
    public class HomeWorkBar : SerializedMonoBehaviour
    {
        public Slider homeWorkCount;
        public Class currentClass;
        public Text count;
        public Sprite[] emote;
        public Image emoteIcon;
        /// <summary>
        /// Bands are 20 wide: below 20, 20 to 39, 40 to 59, 60 to 79, and 80 or more; a count of 45
        /// yields the third label.
        /// </summary>
        private string getHomeWorkText()
        {
            if (currentClass.HomeWorkContentCount < 20)
            {
                return "没有";
            }
            else  if (currentClass.HomeWorkContentCount < 40)
            {
                return "少量";
            }
            else if (currentClass.HomeWorkContentCount < 60)
            {
                return "中等";
            }
            else if (currentClass.HomeWorkContentCount < 80)
            {
                return "大量";
            }
            else
            {
                return "极多";
            }

        }

        /// <summary>
        /// Uses the same thresholds as getHomeWorkText, so emote needs at least five sprites; a
        /// count of 45 selects emote[2].
        /// </summary>
        private Sprite GetEmote()
        {
            if (currentClass.HomeWorkContentCount < 20)
            {
                return emote[0];
            }
            else if (currentClass.HomeWorkContentCount < 40)
            {
                return emote[1];
            }
            else if (currentClass.HomeWorkContentCount < 60)
            {
                return emote[2];
            }
            else if (currentClass.HomeWorkContentCount < 80)
            {
                return emote[3];
            }
            else
            {
                return emote[4];
            }
        }

        public void SetData(Class currentClass)
        {
            this.currentClass = currentClass;
            RefreshListDisplay();
            // The listener is added after the first refresh, so setting the slider value there
            // does not write back to the class.
            homeWorkCount.onValueChanged.AddListener(onSetHomeWork);
        }

        private void onSetHomeWork(float arg0)
        {
            // The float is truncated to int; with wholeNumbers on it is already whole.
            currentClass.SetHomeWorkCount((int)arg0);
            RefreshListDisplay();
        }

        private void RefreshListDisplay()
        {
            // Range and step are re-applied on every refresh; minValue is left as configured on
            // the slider.
            homeWorkCount.wholeNumbers = true;
            homeWorkCount.maxValue = 100;
            // Reads back the class's count, so the slider shows whatever SetHomeWorkCount stored;
            // reassigning the value fires the listener again only when it differs.
            homeWorkCount.value = currentClass.HomeWorkContentCount;
            count.text = "(家庭作业量：" + getHomeWorkText() + ")";
            emoteIcon.sprite = GetEmote();
        }
    }
}
