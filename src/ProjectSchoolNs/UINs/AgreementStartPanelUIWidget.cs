/*
 * Shows the user agreement state on the start screen and opens the agreement panel on request.
 * Init subscribes to the agreement manager's change event and syncs the toggle. On the first game
 * it also opens a message box whose positive button opens the agreement panel and whose other
 * button, or closing the box, calls Deny. Release removes the subscription.
 */
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.UserAgreementNs;
namespace ProjectSchoolNs.UINs
{
    public class AgreementStartPanelUIWidget:StartPanelUIWidget
    {
        [SerializeField] private UIPanelReference userAgreementPanelRef = null;
        [SerializeField] private Button showAgreementBtn = null;
        [SerializeField] private Toggle userAgreeTg = null;
        public override void Init()
        {
            gameObject.SetActive(true);
            showAgreementBtn.onClick.AddListener(OnClickShowAgreement);
            // Added here and removed in Release, so each Init needs a matching Release or
            // UpdateAgreeState keeps running for a released widget.
            Singleton<UserAgreementManager>.Instance.OnAgreeStateChanged += UpdateAgreeState;
            // Called once directly so the toggle already matches the stored state before any
            // change event arrives.
            UpdateAgreeState();
            if (Singleton<UserAgreementManager>.Instance.IsFirstGame)
            {
                ShowFirstMessage();
            }
        }

        private void ShowFirstMessage()
        {
            string titleText = Framework.I18nMgr.GetText("尊敬的校长");
            string desc = Framework.I18nMgr.GetText("您愿意协助我们把《学园构想家》变得更好吗？");
            string url = "";
            IList<CommonButton.CommonButtonConfig> buttons = new List<CommonButton.CommonButtonConfig>()
            {
                CommonButton.NewConfigPositive(Framework.I18nMgr.GetText("好呀！"),ClickConfirm),
                CommonButton.NewConfig(Framework.I18nMgr.GetText("不必了"),ClickCancel),
            };
            // Closing the box takes the same path as "不必了", so dismissing it counts as a refusal.
            var closeCallBack = new CommonMessageBox.OnMessageClose(ClickCancel);
            CommonMessageBox.NewBox(titleText, desc,
                url, buttons, true, closeCallBack,"CommonMessageBox",false,true,100f);
        }

        private void ClickCancel()
        {
            Singleton<UserAgreementManager>.Instance.Deny();
        }
        private void ClickConfirm()
        {
            ShowUserAgreementPanel();
        }
        
        public override void Release()
        {
            Singleton<UserAgreementManager>.Instance.OnAgreeStateChanged -= UpdateAgreeState;
        }
        
        private void UpdateAgreeState()
        {
            // The sync is one-way: the toggle mirrors the manager, and nothing in this class reads
            // the toggle back.
            userAgreeTg.isOn = Singleton<UserAgreementManager>.Instance.IsAgree;
        }

        private void OnClickShowAgreement()
        {
            ShowUserAgreementPanel();
        }

        public void ShowUserAgreementPanel()
        {
            Singleton<UIManager>.Instance.PushPanel<UserAgreementPanel>(new UIPanelContext<UserAgreementPanel>(userAgreementPanelRef.Panel, transform.root));
        }
    }
}
