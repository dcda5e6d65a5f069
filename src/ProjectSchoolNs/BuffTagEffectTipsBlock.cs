/*
 * Fills one tooltip row for an effect: the icon and description always come from the effect. The
 * value label is filled and tinted only when the effect's value is nonzero.
 */
using ProjectSchoolNs.Core.CharacterSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class BuffTagEffectTipsBlock : MonoBehaviour
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI valuetext;
        public Image Image;
        public void SetData(EffectData effect)
        {

            float i = effect.value;
            Image.sprite = effect.GetIcon();
            Name.text = effect.GetInfo();//显示描述
            // Only the text is cleared for a zero value, so the label keeps whatever color it had
            // from earlier use.
            if (i == 0)
            {
                valuetext.text = "";//数值不显示
            }
            else
            {
                valuetext.text = effect.GetValueText();//显示数值
                valuetext.color = effect.GetValueColor();
            }
        }
    }
}
