/*
 * Holds the swatch image and name label for one legend entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class MapFieldColorLegend : MonoBehaviour
    {
        public Image colorLegend;
        public TextMeshProUGUI nameTMP;
    }
}
