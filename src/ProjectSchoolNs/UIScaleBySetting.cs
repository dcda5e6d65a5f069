using FrameworkNs;
using FrameworkNs.SettingNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Changes the canvas reference resolution to the UI scale setting; a larger reference
    /// resolution makes the UI smaller.
    /// </summary>
    public class UIScaleBySetting : MonoBehaviour
    {
        public CanvasScaler scaler;

        /// <summary>
        /// Indexed by setting: 0 Small, 1 Middle, 2 Large.
        /// </summary>
        public Vector2Int[] config = new Vector2Int[3]
        {
            new(2560, 1440),
            new(1920, 1080),
            new(1664, 936)
        };
        
        public void Awake()
        {

            // The scaler is fetched before the callback is added, so the invoke-once call finds it
            // set.
            scaler = GetComponent<CanvasScaler>();
            var settings = Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings;
            settings.UI_Scale.AddModifyValueChangedCallbackAndInvokeOnce(
                Referesh);
            // Applies the current value again once the scaler is known.
            Referesh(settings.UI_Scale.RawValue);
        }

        void Referesh(UIScale cur)
        {
            switch(cur)
            {
                case UIScale.Small:
                    scaler.referenceResolution = config[0];
                    break;
                case UIScale.Middle:
                    scaler.referenceResolution = config[1];
                    break;
                case UIScale.Large:
                    scaler.referenceResolution = config[2];
                    break;
            }
        }

        /// <summary>
        /// Unregisters the callback so the settings object holds no reference to a destroyed
        /// canvas.
        /// </summary>
        void OnDestroy()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.RemoveModifyValueChangedCallbackAndInvokeOnce(Referesh);
        }
    }
}
