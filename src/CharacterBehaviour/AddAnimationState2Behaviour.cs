/*
 * Graph node that pushes an animation state with a weight onto the running graph's override list
 * and then continues through its single output. Its nested runtime behaviour builds a
 * CharacterAnimationStateWeight from the configured state and weight, adds it, and ends at once.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
	public class AddAnimationState2Behaviour : AbstractCharacterBehaviourNode
	{
		[Node.Input(backingValue = Node.ShowBackingValue.Never, typeConstraint = Node.TypeConstraint.None)]
		public Empty inNode;
		[Node.Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.None, backingValue = Node.ShowBackingValue.Never)]
		public Empty outNode;


		public CharacterAnimationState addState;

		public float weight;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AddAnimationState2BehaviourBehaviour();
			
		}

		public class AddAnimationState2BehaviourBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AddAnimationState2Behaviour>
		{
			protected override void OnStart()
			{

				CharacterAnimationStateWeight state = new CharacterAnimationStateWeight();
				state.State = Node.addState;
				state.Weight = Node.weight;


				// Contains uses the element type's equality, so a matching entry already in the
				// list is not added a second time.
				if (!CharacterBehaviourGraphBehaviour.OverwrideAnimationState.Contains(state))
				{
					CharacterBehaviourGraphBehaviour.OverwrideAnimationState.Add(state);
				}
				
				End();
			}

			protected override void OnUpdate()
			{
				// Re-runs the whole start step, including the call to End().
				OnStart();
			}

			protected override void OnEnd()
			{
				OutPutNodeName = nameof(outNode);
			}
		}
	}
}
