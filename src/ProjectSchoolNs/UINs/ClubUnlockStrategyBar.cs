/*
 * Shows one unlocked club strategy as a bar: SetData copies the runtime strategy's icon and name
 * into the image and text fields.
 */
using ProjectSchoolNs.ClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClubUnlockStrategyBar : MonoBehaviour
    {
        [SerializeField] Image iconImg;
        [SerializeField] TMP_Text nameTxt;
        public void SetData(IClubStrategyRuntime strategyRuntime)
        {
            iconImg.sprite = strategyRuntime.Icon;
            nameTxt.text = strategyRuntime.Name;
        }
    }

}
