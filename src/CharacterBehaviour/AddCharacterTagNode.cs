/*
 * Graph node that may add a tag to the graph's own character, then continues through its output.
 * The tag comes from the tag input or, when that is unconnected, from the field. A null tag or a
 * failed roll against Probability skips the addition, and the node ends either way.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs.TagBuffNs;

namespace CharacterBehaviour
{
	public class AddCharacterTagNode : AbstractCharacterBehaviourNode
	{
		[Node.Input(backingValue = Node.ShowBackingValue.Never, typeConstraint = Node.TypeConstraint.None)]
		public Empty inNode;
		[Node.Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.None, backingValue = Node.ShowBackingValue.Never)]
		public Empty outNode;
		/// <summary>
		/// At 1 the roll always passes, because Random.Range(0, 1f) never exceeds 1; at 0 the tag
		/// is added only on a roll of exactly 0.
		/// </summary>
		public float Probability = 1;
		public Tag tag;


		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AddCharacterTagNodeBehaviour();
		}

		public class AddCharacterTagNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AddCharacterTagNode>
		{
			protected override void OnStart()
			{

				var tag = GetInputValue<Tag>(nameof(AddCharacterTagNode.tag), Node.tag);
				if (tag != null)
				{
					// A roll above Probability ends the node without adding the tag.
					if (Random.Range(0, 1f) > Node.Probability)
					{
						End();
						return;
					}

					CharacterEntity.AddTag(tag);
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
