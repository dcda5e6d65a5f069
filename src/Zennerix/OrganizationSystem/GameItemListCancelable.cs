/*
 * A GameItemList with confirm and cancel buttons: confirm reports the current selection, and
 * cancel reports the item that was selected when the list was set up.
 */
using System;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;

namespace Zennerix.OrganizationSystem
{
    public class GameItemListCancelable : GameItemList
    {
        GameItem initGameItem;
        public Button confirmBtn;
        public Button cancelBtn;
        public Action<GameItem> OnConfirmCallback;
        public Action<GameItem> OnCancelCallback;

        private void Awake()
        {
            if (confirmBtn)
            {
                confirmBtn.onClick.AddListener(OnConfirm);
            }

            if (cancelBtn)
            {
                cancelBtn.onClick.AddListener(OnCancel);
            }
        }

        public override void SetCurrentSelectItem(GameItem item)
        {
            base.SetCurrentSelectItem(item);
            // The item given here, including data[0] chosen by SetData, is remembered, so later
            // clicks can be reverted by OnCancel.
            initGameItem = item;
        }

        private void OnConfirm()
        {
            OnConfirmCallback?.Invoke(currentSelectItem);
        }
        
        private void OnCancel()
        {
            // The callback receives the initial item, not the current one, so the caller can
            // restore the earlier choice.
            OnCancelCallback?.Invoke(initGameItem);
        }
    }
}
