/*
 * Two controllers share one wheel button. PushWheelPanelFC borrows the key config of a
 * WheelPanelFC, and when clicked it calls that controller's TryShow to open its focus panel. While
 * WheelPanelFC is enabled, its click handler starts with InitState true. Performing the click
 * shows the wheel, the right stick sets the wheel direction, and cancelling closes the wheel with
 * true and closes the focus panel. If the click is not performed when WheelPanelFC finishes
 * enabling, the wheel and panel are closed at once.
 */
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.WheelNs;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class PushWheelPanelFC : FocusController
    {
        [SerializeField]
        private WheelPanelFC wheelPanelFC;

        /// <summary>
        /// Set on every OnEnable so that the first enabled Update refreshes the key display even if
        /// the binding state did not change.
        /// </summary>
        private bool stateDirty;
        public override bool CanActive 
        { 
            get
            {
                if (!base.CanActive) return false;
                return true;
            }
        }

        private IActionBindHandle<ButtonAB> buttonHandle;

        protected override void OnInitController()
        {
            base.OnInitController();
            
            buttonHandle = ReqActionBind<ButtonAB>(false);
            buttonHandle.ActionBind.Init(wheelPanelFC.KeyConfig);
            if (buttonHandle.ActionBind.Handler is ButtonAB.ClickIH clickIH)
            {
                clickIH.OnPerformed += wheelPanelFC.TryShow;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            stateDirty = true;
        }

        protected override void OnDisableController()
        {
            buttonHandle?.Shutdown();
            base.OnDisableController();
        }

        private void Update()
        {
            if (!isEnabled) return;
            // The borrowed binding is set up only while the wheel component reports CanUse. The
            // key display is refreshed when SetupOrShutdown returns true or the dirty flag is set.
            if (stateDirty || buttonHandle.SetupOrShutdown(wheelPanelFC.Component.CanUse))
            {
                stateDirty = false;
                if (keyDisplay)
                    keyDisplay.SetData(this, null);
            }
        }

        protected override void OnGetActionBinds(ICollection<ActionBind> actionBinds)
        {
            base.OnGetActionBinds(actionBinds);
            // Adds the borrowed binding so it is reported along with this controller's own binds.
            actionBinds.Add(buttonHandle.ActionBind);
        }
    }

    public class WheelPanelFC : FocusController<WheelPanel>
    {
        [SerializeField]
        private FocusPanel focusPanel;
        public FocusPanel FocusPanel => focusPanel;

        [SerializeField]
        protected KeyConfigRef<ButtonKeyConfig> keyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.LeftStickPress, new I18nText("轮盘"))
        };
        public KeyConfigRef<ButtonKeyConfig> KeyConfig => keyConfig;

        [SerializeField]
        private KeyConfigRef<AxisKeyConfig> axisKeyConfig = new()
        {
            KeyConfig = new AxisKeyConfig(AxisActionType.RightStick, CheckDirectionType.Full, new I18nText("切换选择"))
        };
        private IActionBindHandle<ButtonAB> buttonHandle;
        private IActionBindHandle<FreeNavAB> axisHandle1;

        protected override void OnInitController()
        {
            buttonHandle = ReqActionBind<ButtonAB>();
            buttonHandle.ActionBind.Init(keyConfig);
            if (buttonHandle.ActionBind.Handler is ButtonAB.ClickIH clickIH)
            {
                clickIH.InitState = true;
                clickIH.OnPerformed += OnPerformed;
                clickIH.OnCanceled += OnStopPlace;
            }

            axisHandle1 = ReqActionBind<FreeNavAB>();
            axisHandle1.ActionBind.Init(axisKeyConfig);
            axisHandle1.ActionBind.SetCallback(OnValueChanged);
        }

        public void OnPerformed()
        {
            component.Show();
        }

        protected override void OnAfterEnableController()
        {
            base.OnAfterEnableController();
            // If the click handler already reports IsPerformed, the wheel is left as it is.
            // Otherwise the wheel is closed with false and the focus panel is closed.
            if (buttonHandle.ActionBind.Handler is ButtonAB.ClickIH clickIH && clickIH.IsPerformed)
            {
                return;
            }
            component.Close(false);
            focusPanel.Close();
        }

        private void OnValueChanged(FreeNavEventArgs eventArgs)
        {
            component.SetDir(eventArgs.Value, true);
        }

        private void OnStopPlace()
        {
            // Releasing the button passes true to Close, while the disable path and the
            // not-performed path pass false.
            component.Close(true);
            focusPanel.Close();
        }

        protected override void OnDisableController()
        {
            component.Close(false);
        }

        public void TryShow()
        {
            focusPanel.Open();
        }
    }
}
