/*
 * Shows a titled pop-up menu placed at a point, at a RectTransform or at the mouse. The menu
 * destroys itself after a selection, or after a mouse press or cancel made outside it. The NewMenu
 * overloads build it through InternalNewMenu and then position it with AdaptiveRectTransform.
 * Entries with an alias are registered with SceneObjectLibrary and unregistered in OnDestroy.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class CommonUIMenu : MonoBehaviour, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
	{
		/// <summary>
		/// Describes one entry; a disabled entry can carry tip text that is shown through
		/// TipsProxy.
		/// </summary>
		public struct CommonUIMenuElement
		{
			public Sprite icon;

			public string menuText;

			public Action onSelectCall;

			public bool interactable;

			public string UnInteractableTips;

			public string alias;

			/// <summary>
			/// Looks the icon up by name in SpriteTable.
			/// </summary>
			public CommonUIMenuElement(string icon, string menuText, Action onSelectCall, bool interactable = true, string unInteractableTips = null, string alias = null)
			{
				this.icon = SpriteTable.GetSprite(icon);
				this.menuText = menuText;
				this.onSelectCall = onSelectCall;
				this.interactable = interactable;
				UnInteractableTips = unInteractableTips;
				this.alias = alias;
			}

			public CommonUIMenuElement(Sprite icon, string menuText, Action onSelectCall, bool interactable = true, string unInteractableTips = null, string alias = null)
			{
				this.icon = icon;
				this.menuText = menuText;
				this.onSelectCall = onSelectCall;
				this.interactable = interactable;
				UnInteractableTips = unInteractableTips;
				this.alias = alias;
			}

			/// <summary>
			/// The factory forms leave alias null, so entries built with them are never registered.
			/// </summary>
			public static CommonUIMenuElement NewCommonUIMenuElement(string icon, string menuText, Action onSelectCall)
			{
				return new CommonUIMenuElement
				{
					icon = SpriteTable.GetSprite(icon),
					menuText = menuText,
					onSelectCall = onSelectCall,
					interactable = true,
					UnInteractableTips = null
				};
			}

			public static CommonUIMenuElement NewCommonUIMenuElement(Sprite icon, string menuText, Action onSelectCall)
			{
				return new CommonUIMenuElement
				{
					icon = icon,
					menuText = menuText,
					onSelectCall = onSelectCall,
					interactable = true,
					UnInteractableTips = null
				};
			}

			public static CommonUIMenuElement NewCommonUIMenuElement(Sprite icon, string menuText, Action onSelectCall, bool interactable)
			{
				return new CommonUIMenuElement
				{
					icon = icon,
					menuText = menuText,
					onSelectCall = onSelectCall,
					interactable = interactable,
					UnInteractableTips = null
				};
			}
		}

		[SerializeField]
		private TextMeshProUGUI title;

		[SerializeField]
		private RectTransform ElementRoot;

		/// <summary>
		/// Maps each alias to its item so OnDestroy can unregister them; a repeated alias keeps the
		/// later item.
		/// </summary>
		private readonly Dictionary<string, CommonUIMenuItem> aliasDict = new Dictionary<string, CommonUIMenuItem>(8);

		private bool isPointEnter;

		/// <summary>
		/// The frame in which the menu was enabled. LateUpdate ignores input during that frame, so
		/// the press that opened the menu does not close it at once.
		/// </summary>
		private int startFrame;

		private bool isDestroy;

		/// <summary>
		/// Anchors the menu to the current mouse position.
		/// </summary>
		[Obsolete("无法适配手柄操作，请在第一个参数提供一个Position或者RectTransform")]
		public static CommonUIMenu NewMenu(string menuTitle, IList<CommonUIMenuElement> elements, string templete = "CommonUIMenu")
		{
			CommonUIMenu commonUIMenu = InternalNewMenu(menuTitle, elements, templete);
			commonUIMenu.GetOrAddComponent<AdaptiveRectTransform>().SetTarget(Module<InputModule>.Instance.MousePosition, AdaptiveRectTransform.CheckMode.All_Best);
			return commonUIMenu;
		}

		public static CommonUIMenu NewMenu(Vector2 position, string menuTitle, IList<CommonUIMenuElement> elements, string templete = "CommonUIMenu")
		{
			CommonUIMenu commonUIMenu = InternalNewMenu(menuTitle, elements, templete);
			commonUIMenu.GetOrAddComponent<AdaptiveRectTransform>().SetTarget(position, AdaptiveRectTransform.CheckMode.All_Best);
			return commonUIMenu;
		}

		public static CommonUIMenu NewMenu(RectTransform target, string menuTitle, IList<CommonUIMenuElement> elements, string templete = "CommonUIMenu")
		{
			CommonUIMenu commonUIMenu = InternalNewMenu(menuTitle, elements, templete);
			commonUIMenu.GetOrAddComponent<AdaptiveRectTransform>().SetTarget(target, AdaptiveRectTransform.CheckMode.All_Best);
			return commonUIMenu;
		}

		private static CommonUIMenu InternalNewMenu(string menuTitle, IList<CommonUIMenuElement> elements, string templete)
		{
			// Created on the middle UI layer, then moved under the main UI's top group when
			// UI_Main exists, or under the static panel root otherwise.
			GameObject uIDataInstance = ObjectTable.GetUIDataInstance(templete, UILayer.MiddleUI, null);
			CommonUIMenu newMenu = uIDataInstance.GetComponent<CommonUIMenu>();
			if ((bool)UI_Main.Instance)
			{
				uIDataInstance.transform.SetParent(UI_Main.Instance.TopGroup);
			}
			else
			{
				uIDataInstance.transform.SetParent(Singleton<UIManager>.Instance.StaticUIRoot.PanelRoot);
			}
			uIDataInstance.transform.SetAsLastSibling();
			newMenu.SetData(menuTitle, elements);
			// Layout is rebuilt now, so the menu's size is final before the caller's SetTarget
			// positions it.
			LayoutRebuilder.ForceRebuildLayoutImmediate(newMenu.transform as RectTransform);
			return newMenu;
		}

		private void SetData(string menuTitle, IList<CommonUIMenuElement> elements)
		{
			title.text = menuTitle;
			CommonUIMenuItem uIData = ObjectTable.GetUIData<CommonUIMenuItem>("CommonUIMenuItem");
			// elements must not be null; an empty list gives a menu with only its title.
			using (IEnumerator<CommonUIMenuElement> enumerator = elements.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					// Each pass takes a fresh local copy, so every click closure sees its own
					// entry.
					CommonUIMenuElement item = enumerator.Current;
					CommonUIMenuItem menuItem = Instantiate(uIData, ElementRoot, false);
					menuItem.SetData(item.menuText, item.icon, delegate
					{
						item.onSelectCall?.Invoke();
						// The entry's action runs before the menu is destroyed.
						DestoryCurrentMenu();
					}, item.interactable);
					if (!item.interactable && !string.IsNullOrEmpty(item.UnInteractableTips))
					{
						menuItem.GetOrAddComponent<TipsProxy>().SetCallback(() => TipsUtility.GetTextTips(item.UnInteractableTips));
					}
					if (item.alias != null)
					{
						SceneObjectLibrary.AddAliasEntities(item.alias, menuItem.gameObject);
						aliasDict[item.alias] = menuItem;
					}
				}
			}
		}

		private void OnEnable()
		{
			startFrame = Time.frameCount;
		}

		private void LateUpdate()
		{
			// Closes on a left or right press or a cancel after the opening frame, unless the
			// pointer is over the menu; presses on the menu are left to its items.
			if (Time.frameCount != startFrame && (Module<InputModule>.Instance.LeftOrRightButtonDown || Module<InputModule>.Instance.IsPressCancel) && !isPointEnter)
			{
				DestoryCurrentMenu();
			}
		}

		private void OnDestroy()
		{
			// Set first, so any later call to DestoryCurrentMenu does nothing.
			isDestroy = true;
			foreach (var (text, commonUIMenuItem) in aliasDict)
			{
				// Items that are already destroyed are skipped, since their gameObject can no
				// longer be reached.
				if ((bool)commonUIMenuItem)
				{
					SceneObjectLibrary.RemoveAliasEntities(text, commonUIMenuItem.gameObject);
				}
			}
		}

		public void DestoryCurrentMenu()
		{
			if (!isDestroy)
			{
				Destroy(base.gameObject);
			}
		}

		/// <summary>
		/// Pointer enter and exit keep isPointEnter current for LateUpdate.
		/// </summary>
		void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
		{
			isPointEnter = false;
		}

		void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
		{
			isPointEnter = true;
		}
	}
}
