/*
 * Drives the system cursor by mapping each CursorState to a configured texture and hotspot. Before
 * writing visibility and lock mode to Unity's Cursor, it merges the requested values with gamepad
 * focus mode and the clamp-to-window setting. IManager.InitAsync fills the config and the lookup
 * table, so the setters only change the image after it has run. A per-frame hook reapplies the
 * current state whenever the screen height changes.
 */
using System.Collections;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.SettingNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.SettingNs;
using UnityEngine;

namespace ProjectSchoolNs.CursorNs
{
    public class CursorManager : Singleton<CursorManager>, IManager
    {
        /// <summary>
        /// Built in Init; if two config entries share a state, the later one is kept.
        /// </summary>
        private readonly Dictionary<CursorState, CursorStateConfig> cursorConfigDict = new Dictionary<CursorState, CursorStateConfig>();
        private CursorConfig cursorConfig;
        private CursorState cursorState;
        private bool cursorVisible;
        private bool hideCursor;
        private CursorLockMode cursorLockMode;
        private int lastResolutionHeight;
        private MonoProxy monoProxy;

        public CursorState CursorState
        {
            get => cursorState;
            set
            {
                cursorState = value;
                // None is never stored; it falls back to Default.
                if (cursorState == CursorState.None)
                {
                    cursorState = CursorState.Default;
                }

                // An unconfigured state is still stored but leaves the current cursor image in
                // place.
                if (!cursorConfigDict.TryGetValue(cursorState,out var cursorStateConfig))
                {
                    return;
                }

                Cursor.SetCursor(GetTexture(cursorStateConfig), cursorStateConfig.Hotspot, CursorMode.Auto);
            }
        }
        
        public bool CursorVisible
        {
            get => cursorVisible;
            set
            {
                if (cursorVisible == value)
                {
                    return;
                }

                cursorVisible = value;
                RefreshCursorState();
            }
        }
        
        public CursorLockMode CursorLockMode
        {
            get => cursorLockMode;
            set
            {
                if (cursorLockMode == value)
                {
                    return;
                }

                cursorLockMode = value;
                RefreshCursorState();
            }
        }

        private Texture2D GetTexture(CursorStateConfig cursorStateConfig)
        {
            var texture = cursorStateConfig.CursorTex;
            // Without scale entries the base texture is used at every resolution.
            if (cursorStateConfig.CursorTexs is not { Length: > 0 })
            {
                return texture;
            }

            // Integer division: a screen height of 2160 over 1080 gives 2, 1440 gives 1 and 900
            // gives 0.
            var heightFactor = Screen.height / cursorConfig.BasicResolutionHeight;
            for (int i = 0; i < cursorStateConfig.CursorTexs.Length; i++)
            {
                var texConfig = cursorStateConfig.CursorTexs[i];
                // Every entry is checked, and the last one whose factor is strictly below the
                // height factor wins; with a height factor of 2, an entry of 1 applies and an
                // entry of 2 does not.
                if (heightFactor > texConfig.Factor)
                {
                    texture = texConfig.CursorTex;
                }
            }

            return texture;
        }

        private void Init()
        {
            cursorConfig = Framework.ConfigMgr.GetConfig<CursorConfig>();
            for (int i = 0; i < cursorConfig.CursorStateConfigs.Length; i++)
            {
                var config = cursorConfig.CursorStateConfigs[i];
                cursorConfigDict[config.State] = config;
            }

            GameSettingManager.Instance.GameSettings.GenericSettings.ClampCursorInWindow
                              .AddRawValueChangedCallbackAndInvokeOnce(OnClampCursorInWindowChanged);

            MonoProxyUtil.Create(this, ref monoProxy);
            monoProxy.OnUpdate += OnUpdate;

            // These fields are assigned directly and skip the setters, so the OnFocusModeChanged
            // call below is what applies them.
            cursorVisible = true;
            cursorLockMode = CursorLockMode.None;

            FocusManager.Instance.OnFocusModeChanged += OnFocusModeChanged;
            OnFocusModeChanged();
        }

        private void OnFocusModeChanged()
        {
            // The cursor is force-hidden only while a gamepad is enabled and focus mode is on.
            if (FocusManager.Instance.IsEnableGamePad)
            {
                hideCursor = FocusManager.Instance.IsFocusMode;
            }
            else
            {
                hideCursor = false;
            }

            RefreshCursorState();
        }

        private void OnUpdate()
        {
            // lastResolutionHeight starts at 0, so the first frame also applies the state's
            // texture.
            if (lastResolutionHeight != Screen.height)
            {
                lastResolutionHeight = Screen.height;
                // The setter has no same-value check, so reassigning it picks the texture again
                // for the new height.
                CursorState=cursorState;
            }
        }
        
        private void RefreshCursorState()
        {
            var temp = cursorVisible;
            if (hideCursor)
            {
                temp = false;
            }

            Cursor.visible = temp;

            //在手柄操作下不允许指针显示的情况下，会触发留空间指针失效的问题
            if (!temp && InputUtil.IsGamepad(InputManager.Instance.InputDeviceType))
            {
                Cursor.lockState = CursorLockMode.Locked;
                return;
            }
            Cursor.lockState = cursorLockMode;
        }

        public void SetToCenter()
        {
            // Fix some cursor animation play failed bug caused by delay update
            Cursor.lockState = CursorLockMode.Locked;
            // Locked mode puts the pointer at the centre; one frame later RefreshCursorState
            // restores the lock mode and visibility that the other inputs ask for.
            TimerManager.Instance.AddNextFrameCall(RefreshCursorState, TimerScope.BlockedWhenModalOpened);
        }

        #region Event

        private void OnClampCursorInWindowChanged(bool cur)
        {
            if (cur)
            {
                // Goes through the property, so an actual change refreshes the cursor at once.
                CursorLockMode = CursorLockMode.Confined;
            }
            else
            {
                CursorLockMode = CursorLockMode.None;
            }
        }

        #endregion

        #region Manager

        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        void IManager.Dispose()
        {
            // Destroys the proxy that delivers OnUpdate, which ends the resolution checks.
            MonoProxyUtil.Destroy(ref monoProxy);
        }

        #endregion
    }
}
