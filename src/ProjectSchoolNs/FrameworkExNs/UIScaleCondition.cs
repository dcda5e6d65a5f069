/*
 * A condition that compares the UI scale raw value in the game settings with a configured UIScale:
 * it passes on equal by default, or on unequal when Not is set. Init subscribes to raw value
 * changes and fires the completion callback whenever a change makes Check pass. Dispose removes
 * that subscription.
 */
using System;
using FrameworkNs;
using FrameworkNs.LocalizationNs;
using ProjectSchoolNs.SettingNs;

namespace ProjectSchoolNs.FrameworkExNs
{
    [Serializable]
    public class UIScaleCondition : FrameworkNs.SimpleConditionHandler.ICondition
    {
        public bool Not;

        public UIScale UIScale;

        private Action notifyCompleted;

        public void Init(Action notifyCompleted)
        {
            this.notifyCompleted = notifyCompleted;
            Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.OnRawValueChanged += OnValueChanged;
        }

        private void OnValueChanged(UIScale cur)
        {
            // The changed value passed in is ignored, because Check reads RawValue from the
            // settings again.
            if (Check()) {
                notifyCompleted?.Invoke();
            }
        }

        public void Dispose()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.OnRawValueChanged -= OnValueChanged;
        }

        public bool Check()
        {
            if (Not) {
                return UIScale != Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.RawValue;
            }
            return UIScale == Singleton<GameSettingManager>.Instance.GameSettings.GenericSettings.UI_Scale.RawValue;
        }
    }
}
