/*
 * Agreement window whose Agree and Deny buttons report the choice to UserAgreementManager and then
 * pop the panel, while Close pops without reporting. Opening plays the window tween forward and
 * selects the first tab; closing plays it backward.
 */
using FrameworkNs.UINs;
using FrameworkNs;
using ProjectSchoolNs.AntiAddictNs;
using ProjectSchoolNs.UserAgreementNs;
using TMPro;
using UnityExtensions.Tween;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class UserAgreementPanel : UIPanelBase
    {
        [SerializeField]
        TweenPlayer windowTweenPlayer;

        [SerializeField]
        Button closeBtn;

        [SerializeField]
        Button denyBtn;
        [SerializeField]
        Button agreeBtn;

        [SerializeField]
        TabControl tabControl;

        void Awake()
        {
            agreeBtn.onClick.AddListener(OnClickAgree);
            closeBtn.onClick.AddListener(PopState);
            // The deny button is optional, so a layout without it still works.
            if (denyBtn)
            {
                denyBtn.onClick.AddListener(OnClickDeny);
            }
        }

        private void OnClickDeny()
        {
            UserAgreementManager.Instance.Deny();
            PopState();
        }

        private void OnClickAgree()
        {
            UserAgreementManager.Instance.Agree();
            PopState();
        }

        protected override void OnInternalOpen()
        {
            base.OnInternalOpen();
            windowTweenPlayer.SetForwardDirectionAndEnabled();

            // Selecting the first tab on every open resets any tab the user chose last time.
            tabControl.SelectFirstTab();
        }

        protected override void OnInternalClose()
        {
            base.OnInternalClose();
            windowTweenPlayer.SetBackDirectionAndEnabled();
        }
    }
}
