/*
 * Account view that, on every enable, shows the current account and a playtime notice picked by
 * the WeiChengNian flag. Cancel closes it; switching accounts pops the panel and then logs out,
 * which raises OnLogout for any subscribed login panel.
 */
using FrameworkNs;
using ProjectSchoolNs.AntiAddictNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class AccountManagementPanel : UIPanelBase
    {
        [SerializeField]
        TMP_Text accountTxt;
        [SerializeField]
        Button cancelBtn;
        [SerializeField]
        Button switchAccountBtn;
        [SerializeField]
        TMP_Text Warning;


        void Awake()
        {
            cancelBtn.onClick.AddListener(ClosePanel);
            switchAccountBtn.onClick.AddListener(SwitchAccount);
        }

        /// <summary>
        /// Pops this panel before logging out, so it is already gone when logout handlers react.
        /// </summary>
        void SwitchAccount()
        {
            PopState();
            AntiAddictSystem.Instance.Logout();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.accountTxt.text = "当前账号：" + AntiAddictSystem.Instance.Account; ;
            // Each notice is looked up with a key plus its full default text.
            if (AntiAddictSystem.Instance.WeiChengNian)
            {
                Warning.text = FrameworkNs.Framework.I18nMgr.GetText("防沉迷未成年提示", "未成年人用户仅可周五、周六、周日和法定节假日每日20时至21时体验游戏，请合理安排游戏时间，做适当身体活动。");
            }
            else
            {
                Warning.text = FrameworkNs.Framework.I18nMgr.GetText("防沉迷成年提示", "您是成年用户，暂无登录时间限制，请合理安排游戏时间，注意休息。");
            }
        }
    }
}
