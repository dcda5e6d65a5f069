/*
 * Gathers game item instances from a memory slot, the character's bag and/or its owned items, then
 * attaches each one to whatever object the target memory key holds: a character, furniture, an
 * interactive slot, an item stack or a followable target. The FindType flags choose which sources
 * are searched, and Attachall decides whether the template searches stop at the first hit. When
 * items were gathered, a handler on the graph's behaviour-finish event can later return them to
 * the bag or remove them from the game.
 */
namespace CharacterBehaviour
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Serialization;
	using XNode;
	using FrameworkNs;
	using FrameworkNs.UtilitiesNs;
	using ProjectSchoolNs;
	using ProjectSchoolNs.CharacterNs.BehaviourNs;
	using ProjectSchoolNs.GameItemNs;
	using Zennerix.GameItemSystem;

	public class AttachItemV2 : AbstractCharacterBehaviourNode
	{
		/// <summary>
		/// Bit flags starting at 1 &lt;&lt; 1, so the values are 2, 4 and 8 and any combination can
		/// be chosen; with none set, nothing is found and the node just ends.
		/// </summary>
		[Flags]
		public enum FindType
		{
			memory = 1 << 1,
			bag = 1 << 2,
			owner = 1 << 3
		}

		[Input]
		public Empty inNode;

		[Output(connectionType = ConnectionType.Override)]
		public Empty outNode;

		public GameItem[] itemTemplete;

		public FindType findType;

		public string findInMemoryKey;

		/// <summary>
		/// When false, the bag and owner searches return on their first matching item, skipping any
		/// remaining templates as well.
		/// </summary>
		public bool Attachall;

		/// <summary>
		/// Memory key whose value decides where the items go; if the key is missing or its value is
		/// null, found items are only detached.
		/// </summary>
		[FormerlySerializedAs("memoryKey")]
		public string targetMemoryKey = "CurrentCharacter";

		/// <summary>
		/// -1 means no hold style ID: items attach through the default path and then take
		/// overwrideHoldStyle, or a root-bone style with unit scale when that is null.
		/// </summary>
		public int useStyle = -1;
		public Nullable<HoldStyleV2> overwrideHoldStyle;

		public bool putOnBagIfTargetIsCharacter;

		/// <summary>
		/// Checked before destroyOnBehaviourEnd, so when both are set the items go back to the bag
		/// and are not removed.
		/// </summary>
		public bool putInBagOnBehaviourEnd;

		public bool destroyOnBehaviourEnd;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AttachItemV2Behaviour();
		}

		public class AttachItemV2Behaviour : GenericCharacterBehaviourFlowNodeBehaviour<AttachItemV2>
		{
			/// <summary>
			/// Searches run in the order memory, bag, owner, appending to one shared list that the
			/// finish handlers later capture.
			/// </summary>
			protected override void OnStart()
			{
				var gameItemInstanceList = new List<GameItemInstance>();

				if(Node.findType.HasFlag(AttachItemV2.FindType.memory))
				{
                    FindInMemory(gameItemInstanceList);
				}

				if(Node.findType.HasFlag(AttachItemV2.FindType.bag))
				{
                    FindInBag(gameItemInstanceList);
				}

				if (Node.findType.HasFlag(AttachItemV2.FindType.owner))
				{
                    FindInOwner(gameItemInstanceList);
				}

				if(gameItemInstanceList.Count>0)
				{
					foreach (var current in gameItemInstanceList)
					{
						// Null entries, such as an empty memory slot, are skipped here.
						if (current != null)
							SetItem(current);
					}
					if(gameItemInstanceList.Count>0)
					{
						if(Node.putInBagOnBehaviourEnd)
						{
							// The lambda captures the list, so the handler acts on exactly the
							// items gathered in this start.
							CharacterBehaviourGraphBehaviour.OnBehaviourFinish+=()=>
							{
								foreach (var current in gameItemInstanceList)
								{
									// Items go into the bag of the behaviour's own character, not
									// the attach target's.
									CharacterEntity.AddBagItem(current, false, Zennerix.GameItemSystem.CharacterBonePart.RightHand, -1, false);
								}
							};
						}
						else if(Node.destroyOnBehaviourEnd)
						{
							CharacterBehaviourGraphBehaviour.OnBehaviourFinish+=()=>
							{
								foreach (var current in gameItemInstanceList)
								{
									Module<GameItemModule>.Instance.RemoveGameItem(current);
								}
							};
						}
					}
				}
				End();
			}

			/// <summary>
			/// For each template in turn, scans owned items from the last index down, matching on
			/// template Id.
			/// </summary>
			private void FindInOwner(List<GameItemInstance> current)
			{
				//遍历需要寻找的item模板
				foreach (var item in Node.itemTemplete)
				{
					//进行角色拥有的item查看
					//倒叙查询
					for (int i = CharacterEntity.OwnerItem.Count - 1; i >= 0; i--)
					{
						if (CharacterEntity.OwnerItem[i].template.Id == item.Id)
						{
							current.Add(CharacterEntity.OwnerItem[i]);
							if (!Node.Attachall)
							{
								// Leaves the whole method, not just the inner loop, so with
								// Attachall off this search adds at most one item.
								return;
							}
						}
					}
				}
			}

			/// <summary>
			/// Same reverse scan as the owner search, over the bag list, so the last matching bag
			/// entry is found first.
			/// </summary>
			private void FindInBag(List<GameItemInstance> current)
			{
				//遍历需要寻找的item模板
				foreach (var item in Node.itemTemplete)
				{
					//进行角色背包item查看
					//倒叙查询
					for (int i = CharacterEntity.BagItem.Count - 1; i >= 0; i--)
					{
						if (CharacterEntity.BagItem[i].template.Id == item.Id)
						{
							current.Add(CharacterEntity.BagItem[i]);
							if (!Node.Attachall)
							{
								return;
							}
						}
					}
				}
			}

			private void FindInMemory(List<GameItemInstance> current)
			{
                // Adds the stored instance even when the key yields null; the attach loop skips
                // such entries.
                current.Add(this.GetMemoryValue<GameItemInstance>(Node.findInMemoryKey, null));
            }

			/// <summary>
			/// Resolves the target once from memory, calls DeattchAll on the item, then dispatches
			/// on the target's runtime type; in the else-if chain the first matching type wins.
			/// </summary>
			private void SetItem(GameItemInstance current)
			{
				//如果有目标角色则将物体挂载
				object characterEntity = null;
				if (CharacterBehaviourGraphBehaviour.Memory.ContainsKey(Node.targetMemoryKey))
					characterEntity = this.GetMemoryValue<object>(Node.targetMemoryKey, null);
				if (characterEntity != null)
				{
					//先解除武器挂载
					current.DeattchAll();
					if (characterEntity is Zennerix.CharacterSystem.CharacterEntity)
					{
						var charactrToBeAttachCharacter = characterEntity as Zennerix.CharacterSystem.CharacterEntity;
						// The character branch can both put the item in the target's bag and
						// attach it, in that order.
						if (Node.putOnBagIfTargetIsCharacter)
							charactrToBeAttachCharacter.AddBagItem(current, true, Zennerix.GameItemSystem.CharacterBonePart.RightHand, -1, false);
						//挂载到角色身上角色实体类正在使用，item实体类使用角色挂点枚举
						if (Node.useStyle != -1)
							current.AttchCharacter(charactrToBeAttachCharacter, Node.useStyle);
						else
						{
							// Attaches with style 0, then replaces currentHoldStyle so the
							// override or root-bone style is what applies.
							current.AttchCharacter(charactrToBeAttachCharacter, 0);
							//角色的挂载默认直接使用持有者的的物体挂载设置
							if (Node.overwrideHoldStyle == null)
								current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = Zennerix.GameItemSystem.CharacterBonePart.Root };
							else
								current.currentHoldStyle = Node.overwrideHoldStyle.Value;
						}
					}
					else if (characterEntity is ProjectSchoolNs.WorldNs.FurnitureInstance)
					{
						//挂载到物体
						if (Node.useStyle != -1)
							current.AttchFurnitureByHoldStyleID(characterEntity as ProjectSchoolNs.WorldNs.FurnitureInstance, Node.useStyle);
						else
						{
							// The furniture, slot and stack branches repeat this pattern: a style
							// ID attaches by that ID, otherwise a plain attach is followed by the
							// override or root-bone style.
							current.AttchFurniture(characterEntity as ProjectSchoolNs.WorldNs.FurnitureInstance);
							if (Node.overwrideHoldStyle == null)
								current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = Zennerix.GameItemSystem.CharacterBonePart.Root };
							else
								current.currentHoldStyle = Node.overwrideHoldStyle.Value;
						}
					}
					else if (characterEntity is Zennerix.Map.InteractiveSlot)
                    {
                        if (Node.useStyle != -1)
                            current.AttchInteractiveSlotByHoldStyleID(characterEntity as Zennerix.Map.InteractiveSlot, Node.useStyle);
                        else
                        {
                            current.AttchInteractiveSlot(characterEntity as Zennerix.Map.InteractiveSlot);
                            if (Node.overwrideHoldStyle == null)
                                current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = Zennerix.GameItemSystem.CharacterBonePart.Root };
                            else
                                current.currentHoldStyle = Node.overwrideHoldStyle.Value;
                        }
                    }
					else if(characterEntity is GameItemStack)
					{
						if (Node.useStyle != -1)
							current.AttchGameItemStack(characterEntity as GameItemStack, Node.useStyle);
						else
						{
							current.AttchGameItemStack(characterEntity as GameItemStack);
							if (Node.overwrideHoldStyle == null)
								current.currentHoldStyle = new HoldStyleV2() { scaleOffset = Vector3.one, bone = Zennerix.GameItemSystem.CharacterBonePart.Root };
							else
								current.currentHoldStyle = Node.overwrideHoldStyle.Value;
						}
					}
					else if(characterEntity is I_FollowableTarget)
					{
						// Followable targets ignore useStyle and hold styles; the item is linked
						// to this character and the target.
						current.AttachTarget(this.CharacterEntity,characterEntity as I_FollowableTarget);
					}
				}
				else
				{
					// With no target, the item is only detached.
					current.DeattchAll();
				}
			}

			protected override void OnEnd()
			{
				// Flow always continues through outNode.
				OutPutNodeName = "outNode";
			}
		}
	}
}
