/*
 * Puts the shared map focus cursor into build mode while this controller is enabled, and registers
 * this controller as one of the cursor's users until it is disabled. When input control is on at
 * init, it also binds the confirm-type button. The cursor control is looked up on each enable and
 * kept for the matching disable.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/MapBuildFocusFC")]
    public class MapBuildFocusFC : FocusController
    {
        /// <summary>
        /// Read only in OnInitController, so the click binding exists only if this was true at that
        /// point.
        /// </summary>
        [SerializeField] private bool enableInputControl = true;

        [SerializeField] private KeyConfigRef<ButtonKeyConfig> clickButtonKeyConfig = new KeyConfigRef<ButtonKeyConfig>()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("选择"))
        };

        private MapFocusCursorControl mapFocusCursorControl;
        
        private IActionBindHandle<ButtonAB> clickHandle;

        public bool EnableInputControl
        {
            get => enableInputControl;
            set => enableInputControl = value;
        }

        public KeyConfigRef<ButtonKeyConfig> ClickButtonKeyConfig
        {
            get => clickButtonKeyConfig;
            set => clickButtonKeyConfig = value;
        }
        
        protected override void OnInitController()
        {
            if (enableInputControl)
            {
                clickHandle = this.ReqActionBind<ButtonAB>(false);
                clickHandle.ActionBind.Init(clickButtonKeyConfig);
                clickHandle.ActionBind.SetCallback(OnClick);
            }
        }

        protected override void OnEnableController()
        {
            // Fetched again on every enable and kept for OnDisableController's RemoveUser call, so
            // a disable relies on an earlier enable.
            mapFocusCursorControl = FocusManager.Instance.FocusCursorUI.MapFocusCursorControl;
            mapFocusCursorControl.SetMode(MapFocusCursorControl.FocusMode.Build);
            mapFocusCursorControl.AddUser(this);
        }

        private void OnClick() { }

        protected override void OnDisableController()
        {
            mapFocusCursorControl.RemoveUser(this);
            // Null-conditional because the handle exists only when input control was on at init.
            clickHandle?.Shutdown();
        }

        private void Update()
        {
            if (!isEnabled) return;
        }
    }
}
