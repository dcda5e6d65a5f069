/*
 * Shows a satisfaction value on a slider and a text. On the first SetData it also creates an
 * element container whose factory instantiates influence cells under modifierRoot.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FrameworkNs.UtilitiesNs;
using Zennerix;

namespace ProjectSchoolNs.UINs
{
    public class SatisfactionGroupUI : MonoBehaviour
    {
        public SampleSlider slider;
        public TextMeshProUGUI satis;
        public TextMeshProUGUI satis2;
        public Image emote;
        public Transform modifierRoot;

        public SimpleElementContainer<ValueElementCell_Influence> elementContainer;
        public void SetData(float value)
        {
            // Maps a value in -100..100 to 0..1: -100 gives 0, 0 gives 0.5, and 100 gives 1.
            slider.value = (value + 100f) / 200f;
            // Rounds to a whole number, so 42.6 displays as "43".
            satis.text = $"{value:0}";
            if(elementContainer == null)
            {
                elementContainer = new SimpleElementContainer<ValueElementCell_Influence>(() => {
                    var res = ObjectTable.GetUIDataInstanceComponment<ValueElementCell_Influence>("ValueElementCell_InfluenceBig", UILayer.MiddleUI);
                    res.transform.SetParent(modifierRoot);
                    // Resets the scale after reparenting so the cell keeps unit scale under
                    // modifierRoot.
                    res.transform.localScale = Vector3.one;
                    return res;
                });
            }
        }
    }
}
