/*
 * Lets the player turn tips on and off with two button bindings that are never set up together.
 * Update sets up the show binding while tips are disallowed and the hide binding while they are
 * allowed. It shuts both down when the tips handler reports it cannot show tips. Each press writes
 * the new state into the handler's AllowShowTips through CleanSetRawValue.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/ToggleTipsFC")]
    public class ToggleTipsFC : FocusController
    {
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> showTipsKCR;
        
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> hideTipsKCR;

        private IActionBindHandle<ButtonAB> showHandle;
        private IActionBindHandle<ButtonAB> hideHandle;

        protected override void OnInitController()
        {
            base.OnInitController();
            showHandle = ReqActionBind<ButtonAB>(false);
            showHandle.ActionBind.Init(showTipsKCR);
            showHandle.ActionBind.OnClick += OnShowTips;

            hideHandle = ReqActionBind<ButtonAB>(false);
            hideHandle.ActionBind.Init(hideTipsKCR);
            hideHandle.ActionBind.OnClick += OnHideTips;
        }

        private void OnHideTips()
        {
            var tipsHandler = Singleton<UIManager>.Instance.TipsHandler;
            tipsHandler.AllowShowTips.CleanSetRawValue(false);
        }

        private void OnShowTips()
        {
            var tipsHandler = Singleton<UIManager>.Instance.TipsHandler;
            tipsHandler.AllowShowTips.CleanSetRawValue(true);
        }

        private void Update()
        {
            if (!isEnabled) return;
            var tipsHandler = Singleton<UIManager>.Instance.TipsHandler;
            // When the handler cannot show tips at all, neither key is offered, whatever
            // AllowShowTips holds.
            if (tipsHandler.CanShowTips)
            {
                var allowShowTips = tipsHandler.AllowShowTips.Value;
                ActionBindHandleEx.SetupOrShutdown(showHandle, !allowShowTips);
                ActionBindHandleEx.SetupOrShutdown(hideHandle, allowShowTips);
            }
            else
            {
                showHandle.Shutdown();
                hideHandle.Shutdown();
            }
        }

        /// <summary>
        /// Both bindings are shut down here because Update returns early once isEnabled is false.
        /// Without this, the last binding that was set up would stay set up.
        /// </summary>
        protected override void OnDisableController()
        {
            base.OnDisableController();
            showHandle.Shutdown();
            hideHandle.Shutdown();
        }
    }
}
