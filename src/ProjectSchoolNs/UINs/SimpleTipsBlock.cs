/*
 * Supplies a text tooltip for a UI block. The block is tipsable when the configured text is valid
 * or an override string is set, and the override wins when both exist.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 只显示一段文字提示的界面块；OverrideTipsData 有值时优先于配置的文字
    /// </summary>
    public class SimpleTipsBlock : MonoBehaviour, I_Tipsable
    {
        [SerializeField]
        private I18nText tips;

        [PostI18nText]
        public string OverrideTipsData { get; set; }

        public bool Tipsable => tips.IsValid || !string.IsNullOrEmpty(OverrideTipsData);

        public GameObject GetTipsData()
        {
            if (!string.IsNullOrEmpty(OverrideTipsData))
            {
                return TipsUtility.GetTextTips(OverrideTipsData);
            }
            return TipsUtility.GetTextTips(tips.GetText());
        }
    }
}
