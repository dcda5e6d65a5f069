/*
 * Holds the serialized parts of one slider row (icon, value text, slider), plus a runtime category
 * that PropertySliderGroupUI writes and Unity does not save.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs
{
    public class PropertySliderBlock : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI valueTMP;
        public SampleSlider slider;
        [NonSerialized]
        public CategoryType categoryType;
    }
}
