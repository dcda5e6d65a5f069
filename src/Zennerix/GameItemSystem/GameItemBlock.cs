/*
 * Shows one item in a UI slot: icon, name, a background tint for contraband, consumable or other
 * items, an optional count badge and a management-core badge. It passes pointer clicks to the
 * assigned callbacks and builds a tooltip on request. The stack overloads feed into
 * SetData(GameItem) and then set the count.
 */
using System;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using Zennerix.CommonUI;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zennerix.GameItemSystem
{
	/// <summary>
	/// 物品数据展示
	/// </summary>
	public class GameItemBlock :CommonUIElement,I_Tipsable,IPointerDownHandler
	{
		public GameObject block;

		public Image ItemIcon;

		public TextMeshProUGUI itemName;

		public TextMeshProUGUI countText;
		
		public Image managementCoreIcon;
		
		public Image ItemBG;
		public GameObject countGO;
		/// <summary>
		/// Both callbacks receive the item and the pointer's screen position. They are not
		/// serialized, so code has to assign them.
		/// </summary>
		[NonSerialized]
		public Action<(GameItem,Vector3)> OnLeftClick;
		[NonSerialized]
		public Action<(GameItem,Vector3)> OnRightDelectClick;


		public GameItem currentItem
		{
			get;
			private set;
		}

		public bool Tipsable => true;

		/// <summary>
		/// A count of 1 hides the badge, and a count over 99 shows "99", so a stack of 150 reads
		/// "99". Any other count, zero included, is shown as it is. Nothing happens without
		/// countText.
		/// </summary>
		public void SetData(ItemStack itemStack)
		{
			SetData(itemStack.GameItem);
			if (countText)
			{
				if (itemStack.Count == 1)
				{
					countText.transform.parent.gameObject.SetActive(false);
				}
				else if (itemStack.Count > 99)
				{
					countText.transform.parent.gameObject.SetActive(true);
					countText.text = "99";
				}
				else
				{
					countText.transform.parent.gameObject.SetActive(true);
					countText.text = itemStack.Count.ToString();
				}
			}
		}

		/// <summary>
		/// Only a stack whose TryGetItem succeeds is shown; otherwise the block keeps whatever it
		/// showed before.
		/// </summary>
		public void SetData(ItemStackV2 stack)
		{
			if (stack.TryGetItem(out var tempt))
			{
				SetData(new ItemStack()
				{
					GameItem = tempt,
					Count = stack.count,
				});
			}
		}

		/// <summary>
		/// currentItem is stored before the check, so a null item clears it while the visuals stay
		/// as they were. A missing icon is only logged, and the null sprite is still assigned.
		/// </summary>
		public void SetData(GameItem item)
		{
			currentItem = item;
			if (!currentItem)
			{
				Debug.Log("模板空");
				return;
			}

			if (currentItem.Icon == null)
			{
                Debug.Log("图标空"+ currentItem.DebugNameI18n.Value);
            }
			
			ItemIcon.sprite = currentItem.Icon;
			itemName.text = currentItem.GetName();
			// Contraband wins over consumable, which wins over every other item.
			if (item.isContraband)
			{
				ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_contraband;
			}
			else if (IsConsumable(currentItem))
			{
				ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_value;

			}
			else
			{
				ItemBG.color = ColorPlatteUtil.GlobalTable.ItemTypeColor_other;

			}
			// Hidden first, so a reused block shows the badge only when the new item is a manager
			// function with a non-null first template.
			managementCoreIcon.transform.parent.gameObject.SetActive(false);
			if (currentItem.isManagerFunction)
			{
				if (currentItem.ManagerFunctionTempletes.Length > 0)
				{
					if (currentItem.ManagerFunctionTempletes[0] != null)
					{
						managementCoreIcon.sprite = currentItem.ManagerFunctionTempletes[0].icon;
						managementCoreIcon.transform.parent.gameObject.SetActive(true);
					}
				}
			}
			
		
		}


		public void DestoryTipsData(GameObject destoryObject)
		{
			Helpers.DestroySelf(destoryObject);
		}

		public override object GetDataObject()
		{
			return currentItem;
		}

		/// <summary>
		/// Returns null for a CharacterPartGroup or an empty slot. Otherwise it fetches a
		/// "GameItemTips" instance on the middle UI layer and fills it with this item.
		/// </summary>
		public GameObject GetTipsData()
		{
			if (currentItem is CharacterPartGroup)
			{
				return null;
			}

			if (currentItem == null)
			{
				return null;
			}
			GameObject go = ObjectTable.GetUIDataInstance("GameItemTips",UILayer.MiddleUI);
			go.GetComponent<GameItemTips>().SetData(currentItem);
			return go;
		}

		public override GameObject GetUIPanel()
		{
			return this.gameObject;
		}

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				OnLeftClick?.Invoke((currentItem,eventData.position));
			}

			// A right click acts only when a handler is set and the item is contraband, and in
			// that case it also plays the block's tween forward if a TweenPlayer is attached.
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				if (OnRightDelectClick != null)
				{
					if (currentItem.isContraband)
					{
						OnRightDelectClick?.Invoke((currentItem,eventData.position));

						var pl = this.GetComponent<UnityExtensions.Tween.TweenPlayer>();
						if (pl != null)
						{
							pl.SetForwardDirectionAndEnabled();
						}
					}
				}
			}
		}

		/// <summary>
		/// Hides the block and hands its GameObject to the main UI's fly-to-bag animation.
		/// </summary>
		public void Destroy()
		{
			gameObject.SetActive(false);
			UI_Main.Instance.FlyToBagButton(gameObject);
		}
		
		/// <summary>
		/// True when any bag function destroys the item on use; a null or empty function list gives
		/// false.
		/// </summary>
		public static bool IsConsumable(GameItem i)
		{
			if (i.FuncationOnPresidentBag == null)
				return false;
            if (i.FuncationOnPresidentBag.Length == 0)
				return false;

            foreach (var funcation in i.FuncationOnPresidentBag)
			{
                if (funcation.DestoryItemOnUse)
                {
					return true;
                }
            }
			return false;
		}
	}
}
