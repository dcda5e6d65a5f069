/*
 * Holds public references to the level text, icons, name, point and time texts and warning object
 * of a research speed tooltip. It has no logic of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ResearchSpeedTips : MonoBehaviour
    {
        public TextMeshProUGUI currentResearchLevel;

        public Image researchIcon;
        public TextMeshProUGUI researchNameText;
        public TextMeshProUGUI researchPointText;
        public TextMeshProUGUI expectedTimeText;
        public GameObject warning;
        
        public Image levelImg;
    }
}
