/*
 * Shows an investment product's current and next level and lets the player pay to upgrade it after
 * a confirmation box. CheckState does all the refreshing. It asks the product whether investment
 * is possible, shows the reason and disables the button when it is not, and fills either the
 * level-up texts or the max-level group. It runs on Awake, on SetData, after a save finishes
 * loading through the OnArchiveLoaded subscription, and after a confirmed investment.
 */
using System;
using FrameworkNs.LocalizationNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;
using static FrameworkNs.Framework;
using FrameworkNs;

namespace ProjectSchoolNs.OtherForcesNs
{
    public class InvestmentProductInspector : OtherForceInspector
    {
        /// <summary>
        /// The cast throws InvalidCastException if the inspector was given a force of another
        /// OtherForces type.
        /// </summary>
        public InvestmentProduct investmentProduct => (InvestmentProduct)force;

        public TextMeshProUGUI levelName;
        public TextMeshProUGUI cost;
        public TextMeshProUGUI ConstructionTime;
        public TextMeshProUGUI lvLimit;
        public TextMeshProUGUI warningtext;
        public GameObject warning;
        public Button InvestmentBtn;
        public GameObject LevelUpDataGroup;
        public GameObject maxLevelGroup;

        public TweenPlayer CoolEffect;

        protected override void Awake()
        {
            base.Awake();
            CheckState();
            // 注册读档完成事件监听
            FrameworkNs.Singleton<ProjectSchoolNs.GameLoadingManager>.Instance.OnArchiveLoaded += RefreshUI;
            
            InvestmentBtn.onClick.AddListener(OnButtonClick);
        }

        protected override void OnDestroy()
        {
            // 取消事件注册
            if (FrameworkNs.Singleton<ProjectSchoolNs.GameLoadingManager>.HasInstance)
            {
                // The HasInstance check avoids touching the manager when no instance exists while
                // this object is destroyed.
                FrameworkNs.Singleton<ProjectSchoolNs.GameLoadingManager>.Instance.OnArchiveLoaded -= RefreshUI;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// 读档完成事件
        /// </summary>
        private void RefreshUI()
        {
            try
            {
                // The exception is logged instead of thrown. An exception from one handler of a
                // multicast event would otherwise stop the handlers after it.
                CheckState();
                
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void SetData(OtherForces force)
        {
            base.SetData(force);
            CheckState();
        }


        void OnButtonClick()
        {
            // Only the first button invokes Investment; the second just closes the box.
            var buttonList = new CommonButton.CommonButtonConfig[]
            {
                CommonButton.NewConfig(I18nMgr.GetText("投资"), Investment),
                CommonButton.NewConfig(I18nMgr.GetText("算了"))
            };
            string title = I18nMgr.GetText("投资建设");
            // The cost comes from NextLevelConfig at click time, the same value CheckState shows
            // on the cost label.
            int currency = investmentProduct.NextLevelConfig.InvestmentCost;
            string content = I18nMgr.GetFormartText("确定花费钱投资xx",
                "确定要花费￥{0}建设{1}吗",currency,investmentProduct.NextLevelConfig.InvestmentLevelName);
            CommonMessageBox.NewBox(title, content, "", buttonList);
        }

        void Investment()
        {
            Module<InvestmentModule>.Instance.Investment(investmentProduct);
            CheckState();
            // The effect plays after CheckState, so the labels already show the new level when it
            // starts.
            CoolEffect.SetForwardDirectionAndEnabled();
        }

        void CheckState()
        {
            // In Awake, before any SetData, no force is set yet, so the refresh is skipped.
            if (force == null)
            {
                return;
            }
            
            var state = investmentProduct.CheckCanInvestment();
            {
                warning.SetActive(!state);
                warningtext.text = investmentProduct.reason;
                InvestmentBtn.interactable = state;

            }

            description.text = investmentProduct.GetDescription;
            ForceName.text = investmentProduct.GetforceName;
            icon.sprite = investmentProduct.GetforceIcon;

            // Only below the top level is NextLevelConfig read; the level label reads as
            // "current>next", with both names localized.
            if (!investmentProduct.isTopLevel)
            {
                levelName.text = I18nMgr.GetText(investmentProduct.currentLevelConfig.InvestmentLevelName) + ">" + I18nMgr.GetText(investmentProduct.NextLevelConfig.InvestmentLevelName);
                
                LevelUpDataGroup.SetActive(true);
                maxLevelGroup.SetActive(false);

                cost.text = investmentProduct.NextLevelConfig.InvestmentCost + "￥";  
                lvLimit.text = I18nMgr.GetFormartText("学园等级X解锁","学园等级{0}解锁", investmentProduct.NextLevelConfig.LvLimit);
                ConstructionTime.text = I18nMgr.GetFormartText("X天","{0}天",0);
            }
            else
            {
                LevelUpDataGroup.SetActive(false);
                maxLevelGroup.SetActive(true);

                // At the top level the warning is hidden whatever CheckCanInvestment returned
                // above. The button's interactable state still follows that result.
                warning.SetActive(false);
            }
        }
    }
}
