/*
 * Builds lookup tables that map input actions, control paths, axis directions and navigate keys to
 * display items for one input device type, and answers lookups from them.
 * RefreshInputActionDisplayItems must run before the lookups return anything: it picks a
 * device-specific config from the shared InputActionDisplayConfig, then refills all four
 * dictionaries from the common control-path items followed by that device config. The lookup
 * methods only read these dictionaries, so their results change only when a refresh selects a
 * different device config.
 */
using System.Collections.Generic;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine.InputSystem;

#pragma warning disable 1591

namespace ProjectSchoolNs.FocusNs
{
    public class InputActionDisplayConfigMap
    {
        /// <summary>
        /// Keyed by the InputAction object resolved through playerInputControl, not by its path, so
        /// a lookup by name or id has to resolve the action first.
        /// </summary>
        private Dictionary<InputAction, InputActionDisplayItem> inputActionDisplayItems
            = new Dictionary<InputAction, InputActionDisplayItem>();
		
		/// <summary>
		/// Filled first with the common control-path items and then with the device ones, so a
		/// device entry for the same path replaces the common one.
		/// </summary>
		private Dictionary<string, InputControlPathDisplayItem> inputControlPathDisplayItems 
			= new Dictionary<string, InputControlPathDisplayItem>();
		
		private Dictionary<AxisActionType, AxisDirectionDisplayItem> axisDirectionDisplayItems
			= new Dictionary<AxisActionType, AxisDirectionDisplayItem>();
		
		private Dictionary<NavigateKeyType, NavigateDisplayItem> navigateDisplayItems
			= new Dictionary<NavigateKeyType, NavigateDisplayItem>();
		
		private PlayerInputControl playerInputControl;
		
		private InputActionDisplayConfig inputActionDisplayConfig;
		
		private InputActionDeviceDisplayConfig inputActionDeviceDisplayConfig;
		
		public string EmojiName { get; set; }
		
		public InputActionDisplayConfigMap(
			PlayerInputControl playerInputControl,
			InputActionDisplayConfig inputActionDisplayConfig)
		{
			this.playerInputControl = playerInputControl;
			this.inputActionDisplayConfig = inputActionDisplayConfig;
		}
		
		public void RefreshInputActionDisplayItems(InputDeviceType inputDeviceType)
		{
			// Kept so the rebuild can be skipped when the selected device config turns out to be
			// the same object as before.
			var oldConfig = this.inputActionDeviceDisplayConfig;
			this.inputActionDeviceDisplayConfig = null;
			// The loop does not break, so when several configs match, the last matching one in
			// DisplayConfigs is kept.
			foreach (var inputActionDeviceDisplayConfig in this.inputActionDisplayConfig.DisplayConfigs)
			{
				if (inputActionDeviceDisplayConfig.InputDeviceType == inputDeviceType)
				{
					// A config matches if its platform filter is off, or the current platform
					// matches it, or the device is a PlayStation pad, the config targets PS5 and
					// the game runs on neither PS4 nor PS5.
					if (!inputActionDeviceDisplayConfig.Platform.Enable
					    || UtilitiesNs.PlatformUtil.IsPlatform(inputActionDeviceDisplayConfig.Platform.Value)
					    || inputDeviceType == InputDeviceType.PlayStation
					    && inputActionDeviceDisplayConfig.Platform.Value == UnityEngine.RuntimePlatform.PS5
					    && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.PS4
					    && UnityEngine.Application.platform != UnityEngine.RuntimePlatform.PS5)
					{
						this.inputActionDeviceDisplayConfig = inputActionDeviceDisplayConfig;
						// EmojiName becomes the emoji table's name, or an empty string when the
						// config has no table assigned.
						EmojiName = inputActionDeviceDisplayConfig.emojiTable ? inputActionDeviceDisplayConfig.emojiTable.name : "";
					}
				}
			}

			// This is a reference comparison, so refreshing with the same selection keeps the
			// existing dictionaries as they are, including the common entries.
			if (this.inputActionDeviceDisplayConfig == oldConfig)
			{
				return;
			}
			
			// All four tables are emptied so that entries from the previously selected device do
			// not survive the switch.
			this.inputActionDisplayItems.Clear();
			this.inputControlPathDisplayItems.Clear();
			this.axisDirectionDisplayItems.Clear();
			this.navigateDisplayItems.Clear();
			//common
			var items = this.inputActionDisplayConfig.InputActionPathDisplayItems;
			if (items != null
			    && items.Length > 0)
			{
				items = this.inputActionDisplayConfig.InputActionPathDisplayItems;
				for (int i = 0; i < items.Length; i++)
				{
					var item = items[i];
					// Entries with an empty path are skipped, and a null key would make the
					// Dictionary indexer throw.
					if (!string.IsNullOrEmpty(item.ControlPath))
					{
						this.inputControlPathDisplayItems[item.ControlPath] = item;
					}
				}
			}
				
			// With no matching device config, only the common control-path entries remain, and the
			// action, axis and navigate tables stay empty.
			if (this.inputActionDeviceDisplayConfig == null)
			{
				return;
			}
			var actionDisplayItems = this.inputActionDeviceDisplayConfig.InputActionDisplayItems;
			if (actionDisplayItems != null
			    && actionDisplayItems.Length > 0)
			{
				actionDisplayItems = this.inputActionDeviceDisplayConfig.InputActionDisplayItems;
				for (int i = 0; i < actionDisplayItems.Length; i++)
				{
					var item = actionDisplayItems[i];
					if (!string.IsNullOrEmpty(item.ActionPath))
					{
						// Action paths that the player's input actions cannot resolve are dropped
						// without any error.
						var inputAction = playerInputControl.FindAction(item.ActionPath);
						if (inputAction != null)
						{
							this.inputActionDisplayItems[inputAction] = item;
						}
					}
				}
			}

			// This runs after the common items, so if both lists contain "<Gamepad>/buttonSouth",
			// the device entry is the one stored.
			items = this.inputActionDeviceDisplayConfig.InputControlPathDisplayItems;
			if (items != null
			    && items.Length > 0)
			{
				items = this.inputActionDeviceDisplayConfig.InputControlPathDisplayItems;
				for (int i = 0; i < items.Length; i++)
				{
					var item = items[i];
					if (!string.IsNullOrEmpty(item.ControlPath))
					{
						this.inputControlPathDisplayItems[item.ControlPath] = item;
					}
				}
			}
			
			var axisItems = this.inputActionDeviceDisplayConfig.AxisDirectionDisplayItems;
			if (axisItems != null
			    && axisItems.Length > 0)
			{
				axisItems = this.inputActionDeviceDisplayConfig.AxisDirectionDisplayItems;
				for (int i = 0; i < axisItems.Length; i++)
				{
					var item = axisItems[i];
					// Keyed by enum value, so a duplicate NavActionType in the array overwrites
					// the earlier entry.
					this.axisDirectionDisplayItems[item.NavActionType] = item;
				}
			}
					
			var navigateDisplayItems = this.inputActionDeviceDisplayConfig.NavigateDisplayItems;
			if (navigateDisplayItems != null
			    && navigateDisplayItems.Length > 0)
			{
				navigateDisplayItems = this.inputActionDeviceDisplayConfig.NavigateDisplayItems;
				for (int i = 0; i < navigateDisplayItems.Length; i++)
				{
					var item = navigateDisplayItems[i];
					this.navigateDisplayItems[item.NavigateKeyType] = item;
				}
			}
		}
		
		public bool TryGetInputActionDisplayItem(string actionNameOrId, out InputActionDisplayItem displayItem)
		{
			// Returns false without a dictionary lookup when the name or id does not resolve to an
			// action.
			var inputAction = playerInputControl.FindAction(actionNameOrId);
			if (inputAction == null)
			{
				displayItem = null;
				return false;
			}
			return this.inputActionDisplayItems.TryGetValue(inputAction, out displayItem);
		}
		
		public bool TryGetInputActionDisplayItem(InputAction inputAction, out InputActionDisplayItem displayItem)
		{
			return this.inputActionDisplayItems.TryGetValue(inputAction, out displayItem);
		}
		
		public bool TryGetInputControlPathDisplayItem(string controlPath, out InputControlPathDisplayItem displayItem)
		{
			// The guard also avoids the exception that Dictionary.TryGetValue throws for a null
			// key.
			if (string.IsNullOrEmpty(controlPath))
			{
				displayItem = null;
				return false;
			}
			return this.inputControlPathDisplayItems.TryGetValue(controlPath, out displayItem);
		}
		
		public bool TryGetNavigateDisplayItem(NavigateKeyType navigateKeyType, out NavigateDisplayItem navigateDisplayItem)
		{
			return navigateDisplayItems.TryGetValue(navigateKeyType, out navigateDisplayItem);
		}
		
		public bool TryGetAxisDirectionDisplayItem(AxisActionType axisActionType, out AxisDirectionDisplayItem axisDirectionDisplayItem)
		{
			return this.axisDirectionDisplayItems.TryGetValue(axisActionType, out axisDirectionDisplayItem);
		}
	}
}
