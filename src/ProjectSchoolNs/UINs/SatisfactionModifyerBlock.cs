/*
 * Shows one satisfaction modifier as a reason label and a signed effect, colors the text and
 * background by sign, and offers the modifier's info as text tips.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace ProjectSchoolNs.UINs
{
    public class SatisfactionModifyerBlock : MonoBehaviour,I_Tipsable
    {
		//from tips
        public TextMeshProUGUI modifyerName;
        public TextMeshProUGUI effect;

		public ProjectSchoolNs.CharacterNs.SatisfactionNs.SatisfactionModifyerConfig current;
		public float currentValue;
        // 背景颜色变化
        public Image bg;
        public Color good;
        public Color bad;

        public void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public bool Tipsable => true;

        /// <summary>
        /// Tips read the config and value stored by the last SetData, so SetData must run before
        /// tips are requested.
        /// </summary>
        public GameObject GetTipsData()
        {
            return TipsUtility.GetTextTips(current.GetInfo(currentValue));
        }

        public void SetData(ProjectSchoolNs.CharacterNs.SatisfactionNs.SatisfactionModifyerConfig current,float value)
        {
            currentValue = value;
			this.current = current;
			// The format "+#;-#;0" gives +5 for 5, -3 for -3 and 0 for zero.
			this.effect.text = current.GetmModifyValue(currentValue).ToString("+#;-#;0");
			this.modifyerName.text = current.GetReason(currentValue);
            // Zero counts as good. Only a negative modify value picks the bad text color and the
            // Inspector's bad background.
            if (current.GetmModifyValue(currentValue) < 0)
            {
                effect.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                bg.color = bad;
            }
            else
            {
                effect.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                bg.color = good;
            }
        }
	}
}
