/*
 * Makes a character interact with a target and then leave through the end, keep or failure output.
 * OnStart finds the target in memory or on the inputSlot port and may swap an occupied slot for a
 * less crowded one in the same room. It then releases any slot the character already holds and
 * starts the interaction once CheckCanInteractive agrees, storing the returned host in
 * CharacterEntity.Hosting. OnUpdate ticks that slot, runs the sub behaviour, and finishes on the
 * host's completion flag, a timer or BreakCondition. OnEnd and OnPause release the target and
 * slot, and OnResume only ends the node.
 */
using ProjectSchoolNs;
using XNode;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.CharacterNs;
using Zennerix.Map;
using ProjectSchoolNs.InteractiveNs;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
namespace CharacterBehaviour
{
	[Node.NodeWidth(600)]
	public class InteractiveNode : AbstractCharacterBehaviourNode, I_HavePriority
	{
		/// <summary>
		/// input端口的名字, 用于寻找farmemory里的交互元素.
		/// </summary>
		public enum EntryType{
			staticKey = 0,
			useMemory = 1,
			useInput = 2,
		}

		public EntryType entryType;
		public Empty inNode;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override, Node.TypeConstraint.Strict)]
		public Empty outOnEndInteractive;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		[System.Obsolete("用subBehvavior")]
		public Empty outKeepInteractive;
		public SubBehaviorPort subBehaviourPort;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty outOnInteractiveFailed;
		public bool playerEndAnimation;
		public PlayCharacterAnimation EndAnimation;
		/// <summary>
		/// 确保上一个node有吧以下参数放入characterBehvaiourgraphbehavioyr的farMemory中 1, inndex, 2, slot的empty rotaion, 3,state
		/// </summary>
		public string InteractableTargetMemoryKey;
		public string InteractableEntryMemoryKey; 
		public bool inputSlot;
		public bool useStaticTime;
		public float StaticTime;
		public string UserEnter;
		[System.Obsolete]
		public bool OutNodeAndKeepInteractive;
		public bool BreakCondition;
		[Tooltip("如果目标被占用, 寻找同一个房间里空闲的")]
		public bool findIdle;
		[Tooltip("开始交互后修改行为的优先级, 0表示不override. 如果小于行为的当前优先级, 会报warning")]
		public float overridePriority;
		private bool canOverridePriority=> overridePriority > 0;
		[Tooltip("结束后重置优先级")]
		public bool resetPriorityOnEnd = true;
		float I_HavePriority.priority
		{
			get
			{
				return overridePriority;
			}

			set
			{
				overridePriority = value;
			}
		}

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
			ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new InteractiveNodeBehaviour();
		}

		public class InteractiveNodeBehaviour : 
			GenericCharacterBehaviourFlowNodeBehaviour<InteractiveNode>,IInteractor
		{
			/// <summary>
			/// Set to null once the interaction has been ended, so OnEnd and OnPause skip ending it
			/// again.
			/// </summary>
			private IInteractable curTarget;
			private InteractiveType interactiveType;
			private float StartTime;
			private float originalPriority;
			public bool BreakCondition;
			ICharacterSubBehaviour subBehaviour;
			/// <summary>
			/// Set by every early exit in OnStart; it selects outOnInteractiveFailed and stops
			/// OnEnd from restoring priority.
			/// </summary>
			public bool Failed;
			public bool finishIntractive;
			protected override string OnGetState()
			{
				if(curTarget!=null)
				{
					return $"正在与{curTarget.ToString()}交互";
				}
				return "无所事事";
			}
			protected override void OnStart()
			{
				{
					Failed = false;
					StartTime = Time.time;
					curTarget = GetMemoryValue<IInteractable>(Node.InteractableTargetMemoryKey, null);
					// With useInput a missing memory target is not yet a failure, because the
					// switch below replaces it from the inputSlot port.
					if (curTarget.IsNull() && Node.entryType != EntryType.useInput)
					{
						Failed = true;
						End();
						return;
					}
					finishIntractive = false;
					//如果空闲, 找空闲的位置.
					if(Node.findIdle)
					{
						// Only an occupied slot is swapped. Every slot of the same Type in the
						// owning room is checked, keeping whichever has fewer characters than the
						// best so far. Example: the target holds 2, A holds 1 and B holds 0, so A
						// replaces it and then B replaces A; on a tie the earlier choice stays.
						if(curTarget is InteractiveSlot slot)
						{
							if(slot.CurrentCharacter.Count>0)
							{
								if(slot.OwnerFurniture.Owner is Room room)
								{
									foreach(var fur in room.FurnitureInstances)
									{
										foreach(var inSlot in fur.interactiveSlot)
										{
											if(inSlot.Type == slot.Type)	
											{
												if(inSlot.CurrentCharacter.Count<slot.CurrentCharacter.Count)
													slot = inSlot;
											}
										}
									}
									curTarget = slot;
								}
							}
						}
							
					}
					string inputName = "";
					switch(Node.entryType)
					{
						case EntryType.staticKey: inputName=GetInputValue<string>("UserEnter", Node.UserEnter); break;
						case EntryType.useMemory: inputName = GetMemoryValue<string>(Node.InteractableEntryMemoryKey, null); break;
						case EntryType.useInput: curTarget =  GetInputValue<IInteractable>("inputSlot", null);inputName=""; break;
					}
					if (curTarget.IsNull())
					{
						Failed = true;
						End();
						return;
					}
					interactiveType = curTarget.InteractiveType;
					System.Text.StringBuilder onceData = null;
					// Hosting holds a single host, so any slot the character still occupies is
					// released before a new interaction starts.
					if(CharacterEntity.Hosting!=null&&CharacterEntity.Hosting.curSlot!=null)
					{
						CharacterEntity.Hosting.curSlot.EndInteractive(CharacterEntity.Hosting);
					}
					if(curTarget.CheckCanInteractive(this,inputName,onceData))
				{
					if(Node.canOverridePriority)
					{
						originalPriority = CharacterBehaviourGraphBehaviour.Priority;
						CharacterBehaviourGraphBehaviour.Priority = Node.overridePriority;
					}
					// For the president in third-person mode, the target's
					// AllowInfiniteInteractive flag is OR'd with useStaticTime; otherwise only
					// useStaticTime is passed.
					if (Module<ThirdPersonMode>.Instance.isEnable && CharacterEntity == Module<PresidentModule>.Instance.President)
					{
						CharacterEntity.Hosting = curTarget.StartInteract(this,inputName, curTarget.AllowInfiniteInteractive | Node.useStaticTime);
					}
					else
					{
						CharacterEntity.Hosting = curTarget.StartInteract(this, inputName, Node.useStaticTime);
					}

					// Only InteractiveSlot targets reach this step. With
					// OutNodeAndKeepInteractive, the character is snapped to the slot's pose and
					// the node ends at once, keeping the host. Otherwise the subBehaviourPort sub
					// behaviour is fetched for OnUpdate.
					if (curTarget is InteractiveSlot)
					{//如果是使用单独交互槽子节点: 不进入Underway;
						if (Node.OutNodeAndKeepInteractive)
						{

							CharacterEntity.SetPosition(((InteractiveSlot)curTarget).transform.position);
							CharacterEntity.SetRotation(((InteractiveSlot)curTarget).transform.rotation.eulerAngles.y);
							End();
							return;
						}
						else
						{
							subBehaviour = TryGetSubBehavior("subBehaviourPort");

						}
					}
				}
				else
				{
						Failed = true;
						End();
				}
				}
			}
			protected override void OnUpdate()
			{
				// Only Furniture and InteractiveSlot interactions are ticked and checked for
				// completion; for other types this method ends the node only through
				// BreakCondition.
				if (interactiveType == InteractiveType.Furniture
					|| interactiveType == InteractiveType.InteractiveSlot)
				{
					if (CharacterEntity.Hosting == null || CharacterEntity.Hosting.curSlot == null)
					{
						End();
						return;
					}
					//判断交互槽被占用情况. 被使用中. 被夺占, 交互继续.
					CharacterEntity.Hosting.curSlot.UpdateInteractive();
					// The sub behaviour runs only while the node is Underway and this character is
					// first in the slot's CurrentCharacter list with the slot in use. Otherwise it
					// is skipped for the frame, but the node keeps running.
					if(state == NodeBehaviourState.Underway && CharacterEntity.Hosting != null && CharacterEntity.Hosting.curSlot != null
						&& CharacterEntity.Hosting.curSlot.CurrentCharacter.Count > 0
						&& CharacterEntity.Hosting.curSlot.CurrentCharacter[0].character == CharacterEntity && CharacterEntity.Hosting.curSlot.inUse)
						{
							subBehaviour?.Update();
						}

					if (state != NodeBehaviourState.Underway)
						return;
					if (CharacterEntity.Hosting == null || CharacterEntity.Hosting.curSlot == null)
					{
						End();
						return;
					}
					// Without useStaticTime the interaction finishes when the host's CustonData.x
					// is 2; with useStaticTime only the timer below decides.
					if(CharacterEntity.Hosting.CustonData.x == 2 && !Node.useStaticTime)
					{
						curTarget.EndInteractive(CharacterEntity.Hosting);
						finishIntractive = true;
						curTarget = null;
					}
					else
					{
						// The port is read every frame, falling back to the field. Example:
						// started at 10 s with StaticTime 3, it finishes on the first update after
						// 13 s.
						float StaticTime = GetInputValue<float>("StaticTime", Node.StaticTime);
						if (Node.useStaticTime && Time.time - StartTime > StaticTime)
						{
							curTarget.EndInteractive(CharacterEntity.Hosting);
							finishIntractive = true;
							curTarget = null;
						}
					}
				}
				// The fallback is this behaviour's own last value, which starts false, not the
				// node's BreakCondition field.
				BreakCondition = GetInputValue<bool>("BreakCondition", BreakCondition);
				if (BreakCondition == true)
				{
					curTarget?.EndInteractive(CharacterEntity.Hosting);
					finishIntractive = true;
				}
				if(finishIntractive)
				{
					End();
				}
			}
			protected override void OnEnd()
			{
					subBehaviour?.End();
					subBehaviour = null;
				// Restores priority only if the override was applied, the node did not fail, and
				// the resetPriorityOnEnd port (falling back to the field) is true.
				if (Node.canOverridePriority && !Failed && GetInputValue<bool>("resetPriorityOnEnd", Node.resetPriorityOnEnd))
				{
					CharacterBehaviourGraphBehaviour.Priority = originalPriority;
				}

				// With OutNodeAndKeepInteractive set, the target, the host slot and Hosting are
				// all kept, so the interaction outlives the node.
				if (Node.OutNodeAndKeepInteractive == false && curTarget != null)
				{
					curTarget?.EndInteractive(CharacterEntity.Hosting);
				}
				if (Node.OutNodeAndKeepInteractive == false && CharacterEntity.Hosting!=null && CharacterEntity.Hosting.curSlot != null)
				{
					CharacterEntity.Hosting.curSlot.EndInteractive(CharacterEntity.Hosting);

				}
				if(Node.OutNodeAndKeepInteractive == false && finishIntractive == false)
				{
					finishIntractive = true;
				}
				if (Node.OutNodeAndKeepInteractive == false)
				{
					CharacterEntity.Hosting = null;
				}
				if(Failed)
				{
					OutPutNodeName = "outOnInteractiveFailed";
				}
				else if(Node.OutNodeAndKeepInteractive)
				{
					OutPutNodeName = "outKeepInteractive";
				}
				else
				{
					OutPutNodeName = "outOnEndInteractive";
				}
				if (Node.playerEndAnimation)
				{
					Node.EndAnimation.Play(CharacterEntity);
				}
			}
			/// <summary>
			/// Releases the target and host slot and marks the interaction finished, but leaves
			/// Hosting set; OnResume then ends the node, which runs OnEnd.
			/// </summary>
			protected override void OnPause()
			{
				
				if (curTarget != null)
				{
					curTarget.EndInteractive(CharacterEntity.Hosting);
					curTarget = null;
				}
				if (CharacterEntity.Hosting != null && CharacterEntity.Hosting.curSlot != null)
				{
					CharacterEntity.Hosting.curSlot.EndInteractive(CharacterEntity.Hosting);

				}
				finishIntractive = true;


			}
			protected override void OnResume()
			{
				End();
			}

			public Zennerix.CharacterSystem.CharacterEntity Entity => CharacterEntity;
		}

	}
}
