/*
 * Shows one satisfaction modifier as a reason label and a signed effect, with tips from the
 * modifier's info. The reason is wrapped in the T1 rich text style, and the background colors come
 * from the global color palette rather than from Inspector fields.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class SatisfactionModifyerBlockV2 : MonoBehaviour, I_Tipsable
    {
		//from tips
		public TextMeshProUGUI modifyerName;
		public TextMeshProUGUI effect;
		public Image BG;
		public ProjectSchoolNs.CharacterNs.SatisfactionNs.SatisfactionModifyerConfig current;
		public float currentValue;

		// 背景颜色变化
        public void SetData(ProjectSchoolNs.CharacterNs.SatisfactionNs.SatisfactionModifyerConfig current,float value)
        {
            currentValue = value;
			this.current = current;
			this.modifyerName.text = TextTable.GlobalTable.GetRichText("T1",current.GetReason(currentValue).ToString());
            // A modify value of zero falls to the good branch. Both branches print the effect with
            // "+#;-#;0", so 4 shows +4 and -2 shows -2.
            if (current.GetmModifyValue(currentValue)<0)
            {
	            effect.text = current.GetmModifyValue(currentValue).ToString("+#;-#;0");
                effect.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                BG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_badColor;
            }
            else
            {
	            effect.text = current.GetmModifyValue(currentValue).ToString("+#;-#;0");
                effect.color = ColorPlatteUtil.GlobalTable.KeyColor_good;
                BG.color = ColorPlatteUtil.GlobalTable.BlockBGColor_goodColor;

            }
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public bool Tipsable => true;

        /// <summary>
        /// Tips read current and currentValue as stored by SetData, so SetData must run before tips
        /// are requested.
        /// </summary>
        public GameObject GetTipsData()
        {
            return TipsUtility.GetTextTips(current.GetInfo(currentValue));
        }
    }
}
