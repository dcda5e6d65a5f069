/*
 * Opens or closes a piece of furniture taken from the furniture input port, through the
 * OpenCloseBehaviour component on its instance, as chosen by isOpenFurniture. The node ends in the
 * same frame and always leaves through outNode, even when the furniture, its instance or the
 * component is missing.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.CharacterSystem;
using XNode;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
namespace CharacterBehaviour
{
	public class ModifyFurniture : AbstractCharacterBehaviourNode
	{
		public Empty inNode;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty outNode;
		public FurnitureInstance furniture;
		public bool isOpenFurniture;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour id)
		{
			return new ModifyFurnitureBehaviour();
		}
		public class ModifyFurnitureBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ModifyFurniture>
		{
			protected override void OnStart()
			{
				// The fallback passed is null, not the node's furniture field.
				FurnitureInstance furniture = GetInputValue<FurnitureInstance>("furniture", null);
				if (furniture == null || furniture.Furnitureinstance == null)
				{
					End();
					return;
				}
				OpenCloseBehaviour _behavior = furniture.Furnitureinstance.GetComponent<OpenCloseBehaviour>();
				if (_behavior == null)
				{
					End();
					return;
				}
				if (Node.isOpenFurniture)
				{
					_behavior.Open();
				}
				else
				{
					_behavior.Close();
				}
				End();
			}
			protected override void OnEnd()
			{
				OutPutNodeName = "outNode";
			}
		}

	}
}
