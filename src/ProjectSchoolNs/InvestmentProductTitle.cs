/*
 * Shows a clickable icon and name for an investment block, kept over the block on screen every
 * frame. It refreshes when the bound block's product changes level or when a save is loaded, and
 * clicking it selects the block on the map.
 */
using System;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class InvestmentProductTitle: DataUIWidgetBase<InvestmentProductBlock>
    {
        public Button button;
        public TweenPlayer tween;
        
        public Image icon;
        public TextMeshProUGUI nameText;

        private float currentHeight=5;
        protected override void BeforeChangeData(InvestmentProductBlock oldData)
        {
            base.BeforeChangeData(oldData);
            // Handlers are removed before the data changes and added again only for non-null new
            // data, so a widget rebound to another block stays subscribed once.
            Module<InvestmentModule>.Instance.OnLevelChanged-=OnLevelChanged;
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded-=OnArchiveLoaded;
        }

        private void OnArchiveLoaded()
        {
            try
            {
                // An exception from the refresh is logged here instead of escaping the
                // archive-loaded event.
                RefreshUI();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnLevelChanged(InvestmentProduct arg1, int arg2)
        {
            if (arg1 == GenericData.investmentProduct)
            {
                RefreshUI();
            }
        }
        
        protected override void AfterChangeData(InvestmentProductBlock newData)
        {
            base.AfterChangeData(newData);

            if (newData == null)
            {
                return;
            }

            Module<InvestmentModule>.Instance.OnLevelChanged+=OnLevelChanged;
            Singleton<GameLoadingManager>.Instance.OnArchiveLoaded+=OnArchiveLoaded;
        }

        public void Open()
        {
            tween.SetForwardDirection();
            tween.enabled = true;
        }

        protected override void OnSetData(InvestmentProductBlock data)
        {
            base.OnSetData(data);

            // Listeners are cleared first so repeated SetData calls do not stack click handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(SelectInvestment);
            
            Open();
        }

        private void SelectInvestment()
        {
            Module<WorldNs.MapModule>.Instance.MapSelecterSubModule.SetSelectObject(GenericData);
        }

        private void Update()
        {
            // Placed at the block's world centre raised by currentHeight, 5 units, converted to
            // screen space.
            transform.position =
                PixelPerfactHelper.WorldPosToRealScreenPos(GenericData.Wpos + Vector3.up * currentHeight);
        }
        protected override void RefreshUI(InvestmentProductBlock data)
        {
            if (GenericData == null)
            {
                return;
            }
            
            // The title is visible only while the block's object is active.
            gameObject.SetActive(data.gameObject.activeSelf);
            icon.sprite = GenericData.investmentProduct.GetforceIcon;
            nameText.text = GenericData.investmentProduct.GetforceName;
        }

        public void Close()
        {
            tween.SetBackDirection();
            tween.enabled = true;
        }

        public void Destroy()
        {
            button.onClick.RemoveAllListeners();
            Helpers.DestroySelf(gameObject);
        }
    }
}
