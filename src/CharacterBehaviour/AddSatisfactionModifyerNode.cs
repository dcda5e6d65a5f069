/*
 * Graph node that sets or removes a satisfaction modifier on a character, then continues through
 * its output. The target is either the graph's own character or the character connected to the
 * TargetCharactrer input. With remove set, the modifier is removed; otherwise it is applied
 * through SetSatisfactionMdify with a value of 0. All the work happens in OnStart, which ends the
 * node at once.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;
using Zennerix.CharacterSystem;

namespace CharacterBehaviour
{
	[XNode.Node.NodeWidth(300)]
	public class AddSatisfactionModifyerNode : AbstractCharacterBehaviourNode
	{
		public enum Target
		{
			self,
			targetCharacrter
		}
		[Node.Input(backingValue = Node.ShowBackingValue.Never, typeConstraint = Node.TypeConstraint.None)]
		public Empty inNode;
		[Node.Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.None, backingValue = Node.ShowBackingValue.Never)]
		public Empty outNode;
		public SatisfactionModifyerSelecter modifyer;

		public Target target;
		/// <summary>
		/// This flag serves only as a port name: the behaviour reads the CharacterEntity input
		/// called TargetCharactrer.
		/// </summary>
		public bool TargetCharactrer;
		public bool remove;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AddSatisfactionModifyerNodeBehaviour();

		}

		public class AddSatisfactionModifyerNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AddSatisfactionModifyerNode>
		{
			protected override void OnStart()
			{
				if (Node.remove)
				{
					switch (Node.target)
					{
						case AddSatisfactionModifyerNode.Target.self:
							CharacterEntity.RemoveSatisfactionModifyer(Node.modifyer);
							break;
						case AddSatisfactionModifyerNode.Target.targetCharacrter:
							// Unlike the self case, this call has no null check, so the
							// targetCharacrter mode expects a character to be connected.
							GetInputValue<CharacterEntity>("TargetCharactrer").RemoveSatisfactionModifyer(Node.modifyer);
							break;
						default:
							break;
					}


				}
				else
				{
					switch (Node.target)
					{
						case AddSatisfactionModifyerNode.Target.self:
							CharacterEntity.SetSatisfactionMdify(Node.modifyer, 0);
							break;
						case AddSatisfactionModifyerNode.Target.targetCharacrter:
							GetInputValue<CharacterEntity>("TargetCharactrer").SetSatisfactionMdify(Node.modifyer, 0);
							break;
						default:
							break;
					}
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
