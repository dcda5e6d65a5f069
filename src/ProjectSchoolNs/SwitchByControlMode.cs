/*
 * Moves a RectTransform between two stored offset layouts depending on whether FocusManager is in
 * focus mode (console-style navigation) or not (keyboard). Awake subscribes to device changes and
 * applies the matching layout immediately, and OnDestroy unsubscribes. The Record methods copy the
 * current offsets into one of the configs, and Current returns the config for the present mode.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class SwitchByControlMode : MonoBehaviour
    {
        [Serializable]
        public struct ModeConfig
        {
            /// <summary>
            /// Unity offsets of the lower-left (offsetMin) and upper-right (offsetMax) corners
            /// relative to the anchors.
            /// </summary>
            public Vector2 offsetMin;
            public Vector2 offsetMax;
        }
        public RectTransform rectTransform;
        public TweenPlayer tweenPlayer;
        public ModeConfig keyBoard;
        public ModeConfig console;


        public ModeConfig Current
        {
            get
            {
                if(!Singleton<FocusManager>.Instance.IsFocusMode)
                    return keyBoard;
                return console;
            }
        }

        /// <summary>
        /// Fetches both components from this GameObject, so the Record methods work even when the
        /// fields were never assigned.
        /// </summary>
        void QuickConfig()
        {
            rectTransform = GetComponent<RectTransform>();
            tweenPlayer   = GetComponent<TweenPlayer>();
        }
        
        void RecordConsole()
        {
            QuickConfig();
            console.offsetMin = rectTransform.offsetMin;
            console.offsetMax = rectTransform.offsetMax;
        }

        void RecordKeyBoard()
        {
            QuickConfig();

            keyBoard.offsetMin = rectTransform.offsetMin;
            keyBoard.offsetMax = rectTransform.offsetMax;
        }

        void ApplyConfigKeyBoard()
        {
            ApplyConfig(keyBoard);
        }

        void ApplyConfigConsole()
        {
            ApplyConfig(console);
        }

        /// <summary>
        /// Uses the rectTransform field, so it must already hold a reference (serialized or set by
        /// QuickConfig) when Awake applies the first layout.
        /// </summary>
        void ApplyConfig(ModeConfig config)
        {
            rectTransform.offsetMin = config.offsetMin;
            rectTransform.offsetMax = config.offsetMax;
        }

        void Awake()
        {
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
            OnFocusDeviceChanged();
        }

        void OnDestroy()
        {
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
        }

        void OnFocusDeviceChanged()
        {
            if (Singleton<FocusManager>.Instance.IsFocusMode)
            {
                ApplyConfigConsole();
            }
            else
            {
                ApplyConfigKeyBoard();
            }
        }
    }
}
