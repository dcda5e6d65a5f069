/*
 * Builds key prompts from a KeyDisplayConfig asset instead of from action binds. OnRefreshDisplay
 * walks the config items, skips those whose device mask misses the current device, and builds
 * elements with the default prefab. Text-only items show their text; other items look up an input
 * action by path in the player input control and show it, with optional text.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public class KeyDisplayFromConfig : KeyDisplayFromActionBinds
    {
        [SerializeField] private KeyDisplayConfig keyDisplayConfig;

        protected override void OnRefreshDisplay()
        {
            // A missing config, a missing item array or an empty array leaves the display empty.
            if (keyDisplayConfig?.KeyDisplayConfigItems is not { Length: > 0 })
            {
                return;
            }

            var inputDeviceMask = FocusManager.Instance.InputDeviceType.ToMask();
            string prefabPath = FocusManager.Instance.InputActionDisplayConfig.DefaultABPrefab;

            foreach (var keyDisplayConfigItem in keyDisplayConfig.KeyDisplayConfigItems)
            {
                if ((keyDisplayConfigItem.InputDeviceMask & inputDeviceMask) == 0)
                {
                    continue;
                }

                if (keyDisplayConfigItem.DisplayType == ProjectSchoolNs.InputNs.ActionBindNs.DisplayType.OnlyText)
                {
                    if (keyDisplayConfigItem.Content.IsEmpty)
                    {
                        continue;
                    }

                    string text = keyDisplayConfigItem.Content.GetText();
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }

                    // Text items need non-empty content. The element gets a null action bind and
                    // the resolved text.
                    KeyDisplayElement textKeyDisplayElement =
                        KeyDisplayElementUtil.Take<KeyDisplayElement>(new(prefabPath, displayStyleIndex));
                    keyDisplayElements.Add(textKeyDisplayElement);
                    textKeyDisplayElement.SetData(null, text);
                    continue;
                }

                if (string.IsNullOrEmpty(keyDisplayConfigItem.InputActionPath))
                {
                    continue;
                }

                // OnlyKey drops the text; any other non-text type shows the item's content beside
                // the key.
                string content = keyDisplayConfigItem.DisplayType == ProjectSchoolNs.InputNs.ActionBindNs.DisplayType.OnlyKey
                    ? null
                    : keyDisplayConfigItem.Content.GetText();
                var inputAction = InputManager.Instance.PlayerInputControl.FindAction(keyDisplayConfigItem.InputActionPath);
                // A path that finds no action skips the item, so a stale path in the config shows
                // nothing for it.
                if (inputAction == null)
                {
                    continue;
                }

                KeyDisplayElement keyDisplayElement =
                    KeyDisplayElementUtil.Take<KeyDisplayElement>(new(prefabPath, displayStyleIndex));

                keyDisplayElements.Add(keyDisplayElement);

                keyDisplayElement.SetInputAction(null, inputAction, content);
            }
        }
    }
}
