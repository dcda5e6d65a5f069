/*
 * Component for a property tooltip with title, type and description text fields. SetData takes a
 * property cell but leaves all three texts unchanged.
 */
using FrameworkNs;
using TMPro;
using UnityEngine;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;

namespace ProjectSchoolNs
{
    public class CommonPropertyTips : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI TypeText;
        public TextMeshProUGUI DesText;

        public void SetData(CommonPropertyCellV2 commonPropertyCellV2)
        {

        }
    }
}
