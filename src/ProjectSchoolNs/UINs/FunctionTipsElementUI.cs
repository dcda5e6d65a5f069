/*
 * Fills one hint row from an IFunctionTips: each key icon slot is shown only when its sprite is
 * set, and the description text is always written.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class FunctionTipsElementUI : MonoBehaviour
    {
        [SerializeField] private GameObject key1Go;
        [SerializeField] private Image key1Icon;
        [SerializeField] private GameObject key2Go;
        [SerializeField] private Image key2Icon;
        [SerializeField] private TMP_Text descText;

        public void SetFunctionTips(IFunctionTips functionTips)
        {
            // Unity's bool conversion is false for a null or destroyed sprite, so either case
            // hides the slot instead of showing an empty image.
            if (functionTips.Key1Icon)
            {
                key1Icon.sprite = functionTips.Key1Icon;
                key1Go.SetActive(true);
            }
            else
            {
                key1Go.SetActive(false);
            }

            if (functionTips.Key2Icon)
            {
                key2Icon.sprite = functionTips.Key2Icon;
                key2Go.SetActive(true);
            }
            else
            {
                key2Go.SetActive(false);
            }

            descText.text = functionTips.Desc;
        }
    }
}
