/*
 * Shows a top tip through UIManager, taking the text from the "TopTipsText" input, or from the
 * i18n table when the port yields nothing.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using XNode;

namespace Zennerix.MissionSystem
{
    public class ShowTopTipsNode : MissionActionNode
    {
        [UniqueId]
        public string TopTipsTextI18nKey;

        [I18nText()] public string TopTipsText;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (!NodeUtility.TryGetInputValue(this, "TopTipsText", this.TopTipsText, out string topTipsText))
            {
                //获取InputPort上的Text失败时尝试读取I18n
                if (!string.IsNullOrEmpty(this.TopTipsTextI18nKey))
                {
                    // TopTipsText is passed as the lookup's default text. When the key is empty as
                    // well, the out value from TryGetInputValue is shown as it is.
                    topTipsText = Framework.I18nMgr.GetText(this.TopTipsTextI18nKey, this.TopTipsText);
                }
            }

            Singleton<UIManager>.Instance.ShowTips(topTipsText);
        }
    }
}
