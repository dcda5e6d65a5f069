/*
 * Graph node that picks a game item and attaches it to the object that a memory key or input
 * names: a character, furniture, an interactive slot, an item stack or another followable target.
 * OnStart takes the item from the own character's bag or from memory, or creates a new one from
 * the item input or field. SetItem then detaches the item and reattaches it, exceptions are
 * logged, and the node ends.
 */
using Helpers2;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;
using GameItem = ProjectSchoolNs.GameItemNs.GameItem;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using UnityEngine.Serialization;

namespace CharacterBehaviour
{
	public class AttachItem : AbstractCharacterBehaviourNode
	{
		[Node.Input(backingValue = Node.ShowBackingValue.Never, typeConstraint = Node.TypeConstraint.None)]
		public Empty inNode;
		[Node.Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.None, backingValue = Node.ShowBackingValue.Never)]
		public Empty outNode;

		/// <summary>
		/// When true, the item is registered with the graph behaviour as temporary, even if no
		/// target was found.
		/// </summary>
		public bool isTemporary = true;
		/// <summary>
		/// At -1 the default attach call is used, and the hold style comes from overwrideHoldStyle
		/// or a root-bone default; any other value is passed to the target-specific attach call.
		/// </summary>
		public int useStyle = -1;
		[FormerlySerializedAs("memoryKey")]
		public string targetMemoryKey = "CurrentCharacter";
		public GameItem[] item;
		public bool findInBag;

		public bool findInMemory;
		public string findInMemoryKey;

		public HoldStyleV2? overwrideHoldStyle;
		public bool putOnBagIfTargetIsCharacter;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AttachItemBehaviour();
		}

		public class AttachItemBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AttachItem>
		{
			protected override void OnStart()
			{
				{
					GameItemInstance currentItemInstance = null;
					if (Node.findInBag)
					{
						if (Node.item.IsNotNullOrEmpty())
						{
							foreach (var e in Node.item)
							{
								// The bag is scanned from the end, so the last matching entry is
								// taken. The outer loop goes on after a hit: with item [A,B] and
								// both in the bag, B's instance is used.
								for (int i = this.CharacterEntity.BagItem.Count - 1; i >= 0; i--)
								{
									if (this.CharacterEntity.BagItem[i].template.Id == e.Id)
									{
										currentItemInstance = CharacterEntity.BagItem[i];
										break;
									}
								}
							}
						}
					}
					else if (Node.findInMemory)
					{
						currentItemInstance = GetMemoryValue<GameItemInstance>(Node.findInMemoryKey);
					}
					else
					{
						// Only the first element of the item input or field is used, and a new
						// instance is created at Vector3.zero.
						var selectedItem = GetInputValue("item", Node.item).TryGet(0);
						if (selectedItem != null)
						{
							currentItemInstance = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(selectedItem, Vector3.zero, 0f, true);
						}
					}
					try
					{
						SetItem(currentItemInstance);
					}
					catch (System.Exception e)
					{
						UnityEngine.Debug.LogException(e);
					}
				}
				End();
			}
			/// <summary>
			/// Does nothing for a null item; when no target is found, the item is only detached.
			/// </summary>
			void SetItem(GameItemInstance current)
			{
				if (current == null)
					return;
				object target = null;
				if (!TryGetMemoryValue(Node.targetMemoryKey, out target))
				{
					target = GetInputValue<object>("targetMemoryKey");
				}
				if (target != null)
				{
					if (Node.findInBag)
					{
						// An item taken from the bag is removed from the character's bag before it
						// is attached elsewhere.
						CharacterEntity.RemoveBagItem(current, true);
					}
					current.DeattchAll();
					if (target is CharacterEntity characterEntity)
					{
						// Puts the item into the target character's bag on the right hand first,
						// then attaches it.
						if (Node.putOnBagIfTargetIsCharacter)
						{
							characterEntity.AddBagItem(current, true, CharacterBonePart.RightHand, -1, false);
						}
						if (Node.useStyle != -1)
						{
							current.AttchCharacter(characterEntity, Node.useStyle);
						}
						else
						{
							current.AttchCharacter(characterEntity);
							if (!Node.overwrideHoldStyle.HasValue)
							{
								// Default hold style: unit scale on the root bone, used when no
								// override is set.
								current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = CharacterBonePart.Root };
							}
							else
							{
								current.currentHoldStyle = Node.overwrideHoldStyle.Value;
							}
						}

					}
					else if (target is FurnitureInstance furnitureInstance)
					{
						if (Node.useStyle != -1)
						{
							current.AttchFurnitureByHoldStyleID(furnitureInstance, Node.useStyle);
						}
						else
						{
							current.AttchFurniture(furnitureInstance);
							if (!Node.overwrideHoldStyle.HasValue)
							{
								current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = CharacterBonePart.Root };
							}
							else
							{
								current.currentHoldStyle = Node.overwrideHoldStyle.Value;
							}
						}
					}
					else if (target is InteractiveSlot interactiveSlot)
					{
						if (Node.useStyle != -1)
						{
							current.AttchInteractiveSlotByHoldStyleID(interactiveSlot, Node.useStyle);
						}
						else
						{
							current.AttchInteractiveSlot(interactiveSlot);
							if (!Node.overwrideHoldStyle.HasValue)
							{
								current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = CharacterBonePart.Root };
							}
							else
							{
								current.currentHoldStyle = Node.overwrideHoldStyle.Value;
							}
						}
					}
					else if (target is GameItemStack gameItemStack)
					{
						if (Node.useStyle != -1)
						{
							current.AttchGameItemStack(gameItemStack, Node.useStyle);
						}
						else
						{
							current.AttchGameItemStack(gameItemStack);
							if (!Node.overwrideHoldStyle.HasValue)
							{
								current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = CharacterBonePart.Root };
							}
							else
							{
								current.currentHoldStyle = Node.overwrideHoldStyle.Value;
							}
						}
					}
					else if (target is I_FollowableTarget followableTarget)
					{
						// Other followable targets ignore both useStyle and overwrideHoldStyle.
						current.AttachTarget(CharacterEntity, followableTarget);
					}
				}
				else
				{
					current.DeattchAll();
				}

				if (Node.isTemporary)
				{
					CharacterBehaviourGraphBehaviour.AddTempItem(current);
				}

			}
			protected override void OnEnd()
			{
				OutPutNodeName = nameof(outNode);
			}
		}
	}
}
