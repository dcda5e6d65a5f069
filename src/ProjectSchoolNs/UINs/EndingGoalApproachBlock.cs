/*
 * Displays one approach of an ending goal as an icon plus localized text; EndingGoalTips creates
 * one of these for each approach.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.EndingNS;

namespace ProjectSchoolNs.UINs
{
    public class EndingGoalApproachBlock : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI text;

        public void SetData(EndingGoalApproach approach)
        {
            icon.sprite = approach.icon;
            text.text = approach.textI18n.GetText();
        }
    }
}
