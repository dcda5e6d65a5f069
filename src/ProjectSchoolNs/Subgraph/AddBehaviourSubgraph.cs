/*
 * A behaviour node that, when started, ends at once and asks the SubgraphNode wired to its
 * subgraphNode input to add that subgraph as a new behaviour group on the running character.
 */
using Zennerix.Common;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.Subgraph
{
	public class AddBehaviourSubgraph : ProjectSchoolNs.CharacterNs.BehaviourNs.AbstractCharacterBehaviourNode
	{
		public class AddBehaviourSubgraphBehaviour : ProjectSchoolNs.CharacterNs.BehaviourNs.GenericCharacterBehaviourFlowNodeBehaviour<AddBehaviourSubgraph>
		{
			protected override void OnStart()
			{
				var subgraphNode = BehaviourNs.BehaviourUtility.GetInputNodeBehaviour<SubgraphNode.SubgraphNodeBehaviour>(this,"subgraphNode");
				// End runs before the add, so this node finishes even when nothing is connected.
				End();
				if(subgraphNode != null)
				{
					subgraphNode.AddAsNewBehaviour(CharacterEntity);
				}
				
			}
		}
		[XNode.Node.OnlyLable]
		public CharacterBehaviour.Empty inNode;
		public SubgraphNode subgraphNode;
		
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AddBehaviourSubgraphBehaviour();
		}
	}
}
