/*
 * Drives the shared map focus cursor in a configurable mode. On enable it applies focusMode to the
 * cursor and registers as a user; on disable it unregisters and shuts down both bindings. With
 * input control on, confirm press and release become cursor pointer down and up, and cancel clears
 * the cursor's selection. Only in the mode equal to the enum's default value does Update switch
 * each binding on or off every frame from the cursor's CanClick and CanCancel flags.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/MapFocusFC")]
    public class MapFocusFC : FocusController
    {
        [SerializeField] private bool enableInputControl = true;

        /// <summary>
        /// Applied to the cursor on each enable. It also decides whether Update gates the bindings,
        /// which happens only for the enum's default value.
        /// </summary>
        [SerializeField] private MapFocusCursorControl.FocusMode focusMode;

        [SerializeField] private KeyConfigRef<ButtonKeyConfig> clickButtonKeyConfig = new KeyConfigRef<ButtonKeyConfig>()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("选择"))
        };

        [SerializeField] private KeyConfigRef<ButtonKeyConfig> cancelButtonKeyConfig = new KeyConfigRef<ButtonKeyConfig>()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Cancel, new I18nText("取消选择"))
        };

        private MapFocusCursorControl mapFocusCursorControl;
        private IActionBindHandle<ButtonAB> clickHandle;
        private IActionBindHandle<ButtonAB> cancelHandle;

        public bool EnableInputControl
        {
            get => enableInputControl;
            set => enableInputControl = value;
        }

        public MapFocusCursorControl.FocusMode FocusMode
        {
            get => focusMode;
            set => focusMode = value;
        }

        public KeyConfigRef<ButtonKeyConfig> ClickButtonKeyConfig
        {
            get => clickButtonKeyConfig;
            set => clickButtonKeyConfig = value;
        }

        public KeyConfigRef<ButtonKeyConfig> CancelButtonKeyConfig
        {
            get => cancelButtonKeyConfig;
            set => cancelButtonKeyConfig = value;
        }
        
        protected override void OnInitController()
        {
            if (enableInputControl)
            {
                clickHandle = this.ReqActionBind<ButtonAB>(false);
                clickHandle.ActionBind.Init(clickButtonKeyConfig);
                // Only a ClickIH handler exposes separate performed and canceled events. With any
                // other handler the confirm binding is initialised but drives no pointer calls.
                if (clickHandle.ActionBind.Handler is ButtonAB.ClickIH handler)
                {
                    handler.OnPerformed += OnPointDown;
                    handler.OnCanceled += OnPointUp;
                }
                
                // Requested with false like the click binding. In the default mode, Update keeps
                // it on only while the cursor reports CanCancel.
                cancelHandle = this.ReqActionBind<ButtonAB>(false);
                cancelHandle.ActionBind.Init(cancelButtonKeyConfig);
                cancelHandle.ActionBind.SetCallback(OnCancel);
            }
        }

        private void OnPointUp()
        {
            // Uses the cursor control cached by OnEnableController, so pointer input must only
            // arrive after an enable.
            mapFocusCursorControl.PointerUp();
        }

        private void OnPointDown()
        {
            mapFocusCursorControl.PointerDown();
        }

        protected override void OnEnableController()
        {
            mapFocusCursorControl = FocusManager.Instance.FocusCursorUI.MapFocusCursorControl;
            mapFocusCursorControl.SetMode(focusMode);
            mapFocusCursorControl.AddUser(this);
        }

        private void OnCancel()
        {
            mapFocusCursorControl.CancelSelect();
        }

        protected override void OnDisableController()
        {
            mapFocusCursorControl.RemoveUser(this);
            clickHandle?.Shutdown();
            cancelHandle?.Shutdown();
        }

        private void Update()
        {
            if (!isEnabled) return;
            // Non-default modes leave the bindings as init and disable left them.
            if (focusMode != default(MapFocusCursorControl.FocusMode)) return;

            if (clickHandle != null)
            {
                // Re-evaluated every frame, so the binding follows CanClick as the cursor's state
                // changes.
                if (mapFocusCursorControl.CanClick)
                {
                    clickHandle.Setup();
                }
                else
                {
                    clickHandle.Shutdown();
                }
            }
            if (cancelHandle != null)
            {
                if (mapFocusCursorControl.CanCancel)
                {
                    cancelHandle.Setup();
                }
                else
                {
                    cancelHandle.Shutdown();
                }
            }
        }
    }
}
