/*
 * A condition that passes when the current focus input device matches a configured device type,
 * optionally limited to one platform, and Not inverts the test. Init stores the completion
 * callback and subscribes to the FocusManager device-change event. Each change re-runs Check and
 * fires the callback only when it passes. Dispose removes that subscription.
 */
using System;
using FrameworkNs;
using FrameworkNs.SettingNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FrameworkExNs
{
    [Serializable]
    public class FocusDeviceCondition : SimpleConditionHandler.ICondition
    {
        private Action notifyCompleted;

        public bool Not;
        public InputNs.InputDeviceType InputDeviceType;
        public Optional<RuntimePlatform> Platform;

        public void Init(Action notifyCompleted)
        {
            this.notifyCompleted = notifyCompleted;
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged += OnFocusDeviceChanged;
        }

        public void Dispose()
        {
            Singleton<FocusManager>.Instance.OnFocusDeviceChanged -= OnFocusDeviceChanged;
        }

        private void OnFocusDeviceChanged()
        {
            if (Check()) {
                notifyCompleted?.Invoke();
            }
        }

        public bool Check()
        {
            if (Not) {
                if (Platform.Enable) {
                    // With Not set, being on a different platform is enough to pass. Otherwise it
                    // passes when the device type differs.
                    if (!PlatformUtil.IsPlatform(Platform.Value)) return true;
                }

                return InputDeviceType != Singleton<FocusManager>.Instance.InputDeviceType;
            }

            // PS按钮设置为PS输入类型且Platform设置为PS5，在非PS平台使用PS输入类型时视为匹配
            if (InputDeviceType == InputNs.InputDeviceType.PlayStation
                && Singleton<FocusManager>.Instance.InputDeviceType == InputNs.InputDeviceType.PlayStation
                && Platform.Enable
                && Platform.Value == RuntimePlatform.PS5
                && !PlatformUtil.IsPlatform(RuntimePlatform.PS4)
                && !PlatformUtil.IsPlatform(RuntimePlatform.PS5)) {
                return true;
            }

            if (Platform.Enable) {
                // The platform limit must pass before the device type is compared, so a matching
                // device on another platform fails.
                if (!PlatformUtil.IsPlatform(Platform.Value)) return false;
            }

            return InputDeviceType == Singleton<FocusManager>.Instance.InputDeviceType;
        }
    }
}
