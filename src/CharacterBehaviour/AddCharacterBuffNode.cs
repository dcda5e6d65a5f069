/*
 * Graph node that may add a buff to the graph's own character, then continues through its output.
 * The buff comes from the buff input or, when that is unconnected, from the field. A null buff or
 * a failed probability roll skips the addition, and the node ends in every case.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

using ProjectSchoolNs.TagBuffNs;

namespace CharacterBehaviour
{
	public class AddCharacterBuffNode : AbstractCharacterBehaviourNode
	{
		[Node.Input(backingValue = Node.ShowBackingValue.Never, typeConstraint = Node.TypeConstraint.None)]
		public Empty inNode;
		[Node.Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.None, backingValue = Node.ShowBackingValue.Never)]
		public Empty outNode;
		public float Probability = 1;
		public Buff buff;

		public float overwrideTime = -1;
		public bool unRefresh;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AddCharacterBuffNodeBehaviour();
		}

		public class AddCharacterBuffNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AddCharacterBuffNode>
		{
			protected override void OnStart()
			{
				var buff = GetInputValue<Buff>(nameof(AddCharacterBuffNode.buff), Node.buff);
				if(buff!=null)
				{
					// Example: with Probability 0.3 and a roll of 0.5, 0.5 > 0.3, so no buff is
					// added.
					if (Random.Range(0, 1f) > Node.Probability)
					{
						End();
						return;
					}

					// unRefresh is inverted, so by default the buff is added with refresh on.
					CharacterEntity.AddBuff(buff, Node.overwrideTime, !Node.unRefresh);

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
