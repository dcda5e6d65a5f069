/*
 * Holds camera-control and interface options: edge scrolling and its speed, keyboard move and
 * rotate speeds, UI scale and cursor clamping. Each is wrapped in a SettingProperty with a
 * default, the current serialized value and a setter that writes back into the field, and all are
 * registered in one container for Revert, Apply and Reset. On Switch or on a Steam Deck the UI
 * scale is forced to Large, both as its default and as its starting value, whatever was saved.
 */
using System;
using UnityEngine;

using FrameworkNs.SettingNs;
using FrameworkNs;
using System.Numerics;
using Steamworks;
using ProjectSchoolNs.UtilitiesNs;

namespace ProjectSchoolNs.SettingNs
{
    [Serializable]
    public class GenericSettings : IGameSettings
    {
        /// <summary>
        /// The field initializers are the values a new instance starts with; the property defaults
        /// in Init repeat them.
        /// </summary>
        [SerializeField]
        private float edgeScrollSpeed = 1;
        [SerializeField]
        private bool edgeScroll;
        [SerializeField]
        private float keyMoveSpeed = 1;
        [SerializeField]
        private float keyRotateSpeed = 1.6f;

        [SerializeField]
        private UIScale uIScale = UIScale.Middle;

        [SerializeField]
        private bool clampCursorInWindow;

        /// <summary>
        /// Null until Init runs; Revert, Apply and Reset need it set.
        /// </summary>
        private SettingPropertyContainer spc;

        public SettingProperty<UIScale> UI_Scale { get; private set; }
        public SettingProperty<bool> EdgeScroll { get; private set; }
        public SettingProperty<float> KeyMoveSpeed { get; private set; }
        public SettingProperty<float> KeyRotateSpeed { get; private set; }
        public SettingProperty<float> EdgeScrollSpeed { get; private set; }
        public SettingProperty<bool> ClampCursorInWindow { get; private set; }

        public void Init(bool isNewSetting)
        {
            if (spc != null)
            {
                return;
            }

            spc = new SettingPropertyContainer();

            // For example a saved Middle scale on a Steam Deck starts the property at Large, while
            // uIScale itself changes only when the property's setter callback runs.
            UIScale defaultScale = UIScale.Middle;
            UIScale currentScale = uIScale;
            // SteamUtils.IsSteamRunningOnSteamDeck is the Steamworks.NET query for Steam Deck
            // hardware.
            if (PlatformUtil.IsPlatform(RuntimePlatform.Switch) || SteamUtils.IsSteamRunningOnSteamDeck())
            {
                defaultScale = UIScale.Large;
                currentScale = UIScale.Large;
            }

            spc.AddProperty(UI_Scale = new SettingProperty<UIScale>(defaultScale,
                                                                    currentScale,
                                                                    cur => uIScale = cur));

            spc.AddProperty(EdgeScroll = new SettingProperty<bool>(false,
                                                                   edgeScroll,
                                                                   cur => edgeScroll = cur));
            spc.AddProperty(EdgeScrollSpeed = new SettingProperty<float>(1,
                                                                         edgeScrollSpeed,
                                                                         cur => edgeScrollSpeed = cur));
            spc.AddProperty(ClampCursorInWindow = new SettingProperty<bool>(false,
                                                                            clampCursorInWindow,
                                                                            cur => clampCursorInWindow = cur));
            spc.AddProperty(KeyMoveSpeed = new SettingProperty<float>(1,
                                                                       keyMoveSpeed,
                                                                       cur => keyMoveSpeed = cur));
            // The 1.6 default matches the field initializer of keyRotateSpeed.
            spc.AddProperty(KeyRotateSpeed = new SettingProperty<float>(1.6f,
                                                                       keyRotateSpeed,
                                                                       cur => keyRotateSpeed = cur));
        }

        public void Revert()
        {
            spc.Revert();
        }

        public void Apply()
        {
            spc.Apply();
        }

        public void Reset()
        {
            spc.Reset();
        }
    }
}
