/*
 * Turns input actions into the text, emoji and icon that the binding UI shows, and always reads
 * the action's binding in the KeyboardMouse group. The path helpers take the override path when
 * one is set and the default path otherwise, and can strip the device part. Each of the Text,
 * Emoji and Sprite lookups has three chained overloads. An ActionType resolves to a config through
 * InputManager, and a config resolves to the first matching action in the player's input control.
 * Finally the config and action give a key path that looks up InputManager's key config, and a
 * config's InputKeyOverride takes priority over the action's binding.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.InputNs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ProjectSchoolNs.UINs.InputNs
{
    public static class InputUIUtil
    {
        #region KeyboardMouse

        public const string KeyboardPathPrefix = "<Keyboard>/";
        /// <summary>
        /// This has the same text as the prefix. A binding whose full path is exactly this, with no
        /// key after the slash, counts as unbound in IsUnbind.
        /// </summary>
        public const string UnbindKeyboardPath = "<Keyboard>/";
        /// <summary>
        /// Binding mask for the KeyboardMouse control group. GetBindingIndex returns the first
        /// binding of the action that matches it.
        /// </summary>
        public static InputBinding KeyboardMouse = InputBinding.MaskByGroup("KeyboardMouse");
        
        public static string GetDisplayPath(InputAction inputAction)
        {
            // Requires the action to have a binding in the KeyboardMouse group.
            var bindingIndex = inputAction.GetBindingIndex(KeyboardMouse);
            var binding = inputAction.bindings[bindingIndex];
            var path = string.IsNullOrEmpty(binding.overridePath) ? binding.path : binding.overridePath;
            // Drops the device part, so "<Keyboard>/space" becomes "space". A path without a slash
            // is returned whole.
            int index = path.IndexOf('/');
            if (index >= 0)
            {
                path = path.Substring(index + 1);
            }
            return path;
        }

        /// <summary>
        /// Returns the key path unchanged, because this string overload does no trimming.
        /// </summary>
        public static string GetDisplayPath(string keyPath)
        {
            return keyPath;
        }

        /// <summary>
        /// Gives the same result as GetDisplayPath(InputAction). This bare key name is what the
        /// lookups below pass to TryGetInputKeyConfig.
        /// </summary>
        public static string GetKeyPath(InputAction inputAction)
        {
            var bindingIndex = inputAction.GetBindingIndex(KeyboardMouse);
            var binding = inputAction.bindings[bindingIndex];
            var path = string.IsNullOrEmpty(binding.overridePath) ? binding.path : binding.overridePath;
            int index = path.IndexOf('/');
            if (index >= 0)
            {
                return path.Substring(index + 1);
            }

            return path;
        }

        /// <summary>
        /// Full path including the device part, which IsUnbind compares against UnbindKeyboardPath.
        /// </summary>
        public static string GetPath(InputAction inputAction)
        {
            var bindingIndex = inputAction.GetBindingIndex(KeyboardMouse);
            var binding = inputAction.bindings[bindingIndex];
            return string.IsNullOrEmpty(binding.overridePath) ? binding.path : binding.overridePath;
        }

        /// <summary>
        /// 获取 Action 对应的 InputBinding 信息
        /// </summary>
        public static InputBinding GetInputBinding(InputAction inputAction)
        {
            var bindingIndex = inputAction.GetBindingIndex(KeyboardMouse);
            return inputAction.bindings[bindingIndex];
        }

        /// <summary>
        /// 使用覆盖绑定来替换 Action 的值
        /// </summary>
        /// <param name="overrideInputAction">绑定覆盖值的 Input Action</param>
        public static void ApplyBindingOverride(this InputAction inputAction, InputAction overrideInputAction)
        {
            // Copies the other action's KeyboardMouse binding as an override onto this action's
            // own KeyboardMouse index. The index is looked up separately on each action because
            // their binding lists can differ.
            int bindingIndex = overrideInputAction.GetBindingIndex(KeyboardMouse);
            var binding = overrideInputAction.bindings[bindingIndex];
            bindingIndex = inputAction.GetBindingIndex(KeyboardMouse);
            inputAction.ApplyBindingOverride(bindingIndex, binding);
        }
        #endregion
        
        #region Text

        public static string GetDisplayText(ActionType actionType)
        {
            // Returns null when InputManager has no config for the action type.
            if (!Singleton<InputManager>.Instance.TryGetInputActionConfig(actionType, out var inputActionConfig))
            {
                return null;
            }
            return GetDisplayText(inputActionConfig);
        }

        public static string GetDisplayText(InputActionConfig inputActionConfig)
        {
            // The pooled list goes back to the pool when the scope is disposed at method end. Only
            // the first action found is used, and null is passed when none match.
            using var action = CollectionPool.GetCollectionScope<List<InputAction>>(out var inputActions);
            InputUtil.GetInputActions(Singleton<InputManager>.Instance.PlayerInputControl, inputActionConfig.ActionNames,
                inputActions);
            return GetDisplayText(inputActionConfig, inputActions.Count > 0 ? inputActions[0] : null);
        }

        public static string GetDisplayText(InputActionConfig inputActionConfig, InputAction inputAction)
        {
            // A configured key override takes priority over the action's binding. With neither,
            // keyPath stays null or empty.
            string keyPath = inputActionConfig.InputKeyOverride;
            if (string.IsNullOrEmpty(keyPath) && inputAction != null)
                keyPath = GetKeyPath(inputAction);

            string keyText = InputUIUtil.GetDisplayPath(keyPath);
            // Falls back to the raw key path unless a key config exists that has valid display
            // text.
            if (Singleton<InputManager>.Instance.TryGetInputKeyConfig(keyPath, out var inputKeyConfig)
                && inputKeyConfig.DisplayText.IsValid)
            {
                keyText = inputKeyConfig.DisplayText.GetText();
            }

            return keyText;
        }
        #endregion

        #region Emoji

        public static string GetEmojiText(ActionType actionType)
        {
            if (!Singleton<InputManager>.Instance.TryGetInputActionConfig(actionType, out var inputActionConfig))
            {
                return null;
            }
            return GetEmojiText(inputActionConfig);
        }

        public static string GetEmojiText(InputActionConfig inputActionConfig)
        {
            // A fixed emoji string on the config skips the action lookup entirely.
            if (!string.IsNullOrEmpty(inputActionConfig.EmojiString))
            {
                return inputActionConfig.EmojiString;
            }
            using var action = CollectionPool.GetCollectionScope<List<InputAction>>(out var inputActions);
            InputUtil.GetInputActions(Singleton<InputManager>.Instance.PlayerInputControl, inputActionConfig.ActionNames,
                inputActions);
            return GetEmojiText(inputActionConfig, inputActions.Count > 0 ? inputActions[0] : null);
        }

        public static string GetEmojiText(InputActionConfig inputActionConfig, InputAction inputAction)
        {
            if (!string.IsNullOrEmpty(inputActionConfig.EmojiString))
            {
                return inputActionConfig.EmojiString;
            }
            
            string keyPath = inputActionConfig.InputKeyOverride;
            if (string.IsNullOrEmpty(keyPath) && inputAction != null)
                keyPath = GetKeyPath(inputAction);

            // Returns null when no key config matches the path, and InputBindElement then falls
            // back to the display text.
            if (!Singleton<InputManager>.Instance.TryGetInputKeyConfig(keyPath, out var inputKeyConfig))
            {
                return null;
            }

            return inputKeyConfig.EmojiText;
        }
        #endregion

        #region Sprite

        public static Sprite GetSprite(ActionType actionType)
        {
            if (!Singleton<InputManager>.Instance.TryGetInputActionConfig(actionType, out var inputActionConfig))
                return null;
            return GetSprite(inputActionConfig);
        }
        public static Sprite GetSprite(InputActionConfig inputActionConfig)
        {
            using var action = CollectionPool.GetCollectionScope<List<InputAction>>(out var inputActions);
            InputUtil.GetInputActions(Singleton<InputManager>.Instance.PlayerInputControl, inputActionConfig.ActionNames,
                inputActions);
            return GetSprite(inputActionConfig, inputActions.Count > 0 ? inputActions[0] : null);
        }

        public static Sprite GetSprite(InputActionConfig inputActionConfig, InputAction inputAction)
        {
            // Resolves the key path the same way as the text and emoji overloads. The result is
            // the key config's icon, or null when there is no key config.
            string keyPath = inputActionConfig.InputKeyOverride;
            if (string.IsNullOrEmpty(keyPath) && inputAction != null)
                keyPath = GetKeyPath(inputAction);

            if (!Singleton<InputManager>.Instance.TryGetInputKeyConfig(keyPath, out var inputKeyConfig))
            {
                return null;
            }

            return inputKeyConfig.Icon;
        }

        public static bool IsUnbind(InputAction inputAction)
        {
            // Compares the full path, so "<Keyboard>/" alone is unbound and any path with a key
            // after the slash is not.
            if (GetPath(inputAction) == UnbindKeyboardPath)
                return true;
            return false;
        }
        #endregion
    }
}
