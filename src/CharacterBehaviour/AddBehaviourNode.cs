/*
 * Graph node that starts a behaviour group on one or more characters, optionally handing them
 * values from this graph's memory. On start its runtime behaviour resolves the group id and a
 * priority. Then, by target mode, it calls AddBehaviourGroupById on the own character, on a
 * connected character, or on each character of a connected list, and ends at once. Memory links
 * are rebuilt from memoryTransfer before each addition.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

using Zennerix.CharacterSystem;
using System.Collections.Generic;
using ProjectSchoolNs;
using Zennerix.Map;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.GameItemNs;
using Zennerix.GameItemSystem;

namespace CharacterBehaviour
{
	[XNode.Node.NodeWidth(500)]
	public class AddBehaviourNode : AbstractCharacterBehaviourNode
	{
		/// <summary>
		/// Chooses who receives the group: the graph's own character, the character on the
		/// TargetCharactrer input, or each entry of the list on the TargetCharactrers input.
		/// </summary>
		public enum Target
		{
			self,
			targetCharacrter,
			targetCharacrters,
		}
		[Node.Input(backingValue = Node.ShowBackingValue.Never, typeConstraint = Node.TypeConstraint.None)]
		[XNode.Node.OnlyLable]
		public Empty inNode;

		[Node.Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.None, backingValue = Node.ShowBackingValue.Never)]
		[XNode.Node.OnlyLable]
		public Empty outNode;
		public CharacterBehaviourGroupV2 AddGroup;
		public string[] memoryTransfer;
		public Target target;
		/// <summary>
		/// These two flags serve as port names: the behaviour reads inputs named after them through
		/// nameof.
		/// </summary>
		public bool TargetCharactrer;
		public bool TargetCharactrers;

		/// <summary>
		/// Chance for each list entry in the targetCharacrters mode; 1 or more always passes, and
		/// other values are compared with a uniform roll. The other modes ignore it.
		/// </summary>
		[Range(0f,1f)]
		public float probability;

		public bool SetPriority;

		public float Priority;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AddBehaviourNodeBehaviour();
		}

		public AddBehaviourNode()
		{
			// Defaults to 1, so every listed character receives the group unless this is lowered.
			this.probability = 1;
		}

		public class AddBehaviourNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AddBehaviourNode>
		{
			private List<MemoryLink> memoryLinks;
			/// <summary>
			/// Creates the list if it is null and refills it with one link per memoryTransfer key;
			/// with no keys it returns before touching the list.
			/// </summary>
			private void GenerateMemoryLinks(ref List<MemoryLink> memoryLinks, CharacterEntity self)
			{
				if (Node.memoryTransfer.IsNullOrEmpty())
					return;

				if (memoryLinks == null)
				{
					memoryLinks = new List<MemoryLink>();
				}
				memoryLinks.Clear();
				foreach (var e in Node.memoryTransfer)
				{
					// The key SelfCharacter is special: it passes this graph's own character under
					// the key InputCharacter instead of a memory lookup.
					if (e == "SelfCharacter")
					{
						memoryLinks.Add(new MemoryLink(CharacterEntity, "InputCharacter"));
					}
					else
					{
						memoryLinks.Add(new MemoryLink(GetMemoryValue<object>(e), e));
					}
				}
			}

			protected override void OnStart()
			{
				if (memoryLinks != null)
				{
					memoryLinks.Clear();
				}
				// With SetPriority off, -1 is passed as the priority; with it on, a connected
				// Priority input overrides the field value.
				var priority = Node.SetPriority ? GetInputValue("Priority", Node.Priority) : -1;

				long tempId = 0;
				if (Node.AddGroup != null)
				{
					tempId = Node.AddGroup.Id;
				}

				// A connected AddGroup input wins over the asset field: a long is taken directly
				// as the id, and a group asset gives its Id.
				if (GetInputValue<object>("AddGroup", default) is long lValue)
				{
					tempId = lValue;
				}
				else
				if (GetInputValue<object>("AddGroup", default) is CharacterBehaviourGroupV2 tValue)
				{
					tempId = tValue.Id;
				}
				switch (Node.target)
				{
					case Target.self:
						GenerateMemoryLinks(ref memoryLinks, CharacterEntity);
						CharacterEntity.AddBehaviourGroupById(tempId, memoryLinks, -1, priority);
						break;
					case Target.targetCharacrter:
						GenerateMemoryLinks(ref memoryLinks, CharacterEntity);
						// If no character is connected, no group is added and the node still ends.
						GetInputValue<CharacterEntity>(nameof(TargetCharactrer))?.AddBehaviourGroupById(tempId, memoryLinks, -1, priority);
						break;
					case Target.targetCharacrters:
						var havedCharactrers = GetInputValue<List<CharacterEntity>>(nameof(TargetCharactrers));
						if (havedCharactrers != null)
						{
							foreach (var e in havedCharactrers)
							{
								if (e != null)
								{
									var p = UnityEngine.Random.Range(0f, 1f);
									if (Node.probability >= 1 || p < Node.probability)
									{
										// Each receiving character gets a fresh local list instead
										// of sharing the field.
										List<MemoryLink> memoryLinks = null;
										GenerateMemoryLinks(ref memoryLinks, CharacterEntity);
										e.AddBehaviourGroupById(tempId, memoryLinks, -1, priority);
									}
								}
							}
						}
						break;
					default:
						break;
				}
				End();
			}

			protected override void OnEnd()
			{
				OutPutNodeName = nameof(outNode);
			}
		}
	}
}
