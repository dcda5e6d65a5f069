/*
 * A start-screen widget that hides itself on Init and leaves Release empty. Its private account
 * handler closes all open UI panels, then pushes an AccountManagementPanel built from
 * AccountLoginPanelRef's panel and this object's root transform.
 */
using FrameworkNs;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectSchoolNs.UINs
{
    public class AccountStartPanelUIWidget : StartPanelUIWidget
    {
        [SerializeField] private Button accountBtn = null;
        [SerializeField] private UIPanelReference accountManagementPanelRef = null;
        [SerializeField] private UIPanelReference AccountLoginPanelRef = null;
        public override void Init()
        {
            // The widget starts hidden, and nothing in this class makes it visible again.
            gameObject.SetActive(false);
        }
        public override void Release()
        {
        }

        #region Event Handlers

        private void OnClickAccount()
        {
            ShowAccountManagementPanel();
        }

        #endregion

        #region Tools
        
        private void ShowAccountManagementPanel()
        {
            Singleton<UIManager>.Instance.PopAllPanel();
            Singleton<UIManager>.Instance.PushPanel<AccountManagementPanel>(new UIPanelContext<AccountManagementPanel>(AccountLoginPanelRef.Panel, transform.root));
        }
        
        #endregion
    }
    
}
