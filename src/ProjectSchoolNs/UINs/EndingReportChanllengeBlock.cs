/*
 * Holds the icon, title and description references of an ending report entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.EndingNS;

namespace ProjectSchoolNs.UINs
{
    public class EndingReportChanllengeBlock : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI titleTMP;
        public TextMeshProUGUI descriptionTMP;
    }
}
