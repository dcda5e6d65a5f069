/*
 * Fills the two rotate-object prompt labels when the object is enabled. In focus mode they show
 * the left and right shoulder key icons. Otherwise they show the display text of the bound
 * rotate-left and rotate-right actions.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs.FocusNs;
using FrameworkNs;
using ProjectSchoolNs.UINs.InputNs;
using ProjectSchoolNs.InputNs;

namespace ProjectSchoolNs
{
    public class RotateMarkShower : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI rotateL;
        [SerializeField] private TextMeshProUGUI rotateR;

        private void OnEnable()
        {
            rotateL.text= InputUIUtil.GetDisplayText(ActionType.RotateObjectLeft);
            rotateR.text= InputUIUtil.GetDisplayText(ActionType.RotateObjectRight);
            // The mode is read only on enable, so a switch while the object stays enabled does not
            // update the labels.
            if (Singleton<FocusManager>.Instance.IsFocusMode)
            {
                rotateL.text = TextUtility.TextProcess("[KeyIcon:LeftShoulder]", null);
                rotateR.text = TextUtility.TextProcess("[KeyIcon:RightShoulder]", null);
            }
            else
            {
                rotateL.text = InputUIUtil.GetDisplayText(ActionType.RotateObjectLeft);
                rotateR.text = InputUIUtil.GetDisplayText(ActionType.RotateObjectRight);
            }
        }

    }
}
