/*
 * Takes the furniture named by a memory key, which may hold either an interactive slot, whose
 * owning furniture is used, or the furniture itself. It subtracts ATK from that furniture's HP and
 * routes to FurnitureIsDestroy or FurnitureSurvive depending on IsDestroy after the hit.
 */
using UnityEngine;
using XNode;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using Zennerix.Map;

namespace CharacterBehaviour
{
    public class AttackFurniture : AbstractCharacterBehaviourNode
    {
		public Empty inNode;

		[Output(connectionType = ConnectionType.Override)]
		public Empty FurnitureIsDestroy;

		[Output(connectionType = ConnectionType.Override)]
		public Empty FurnitureSurvive;

		public string FurnitureKey;
		public float ATK=1;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AttackFurnitureBehaviour();
		}

		public class AttackFurnitureBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AttackFurniture>
		{
			bool furnitureIsDestroy;

			protected override void OnStart()
			{
				// Reset on each start so a reused behaviour does not keep an earlier result; if no
				// furniture is found it stays false and flow takes FurnitureSurvive.
				furnitureIsDestroy = false;
				InteractiveSlot interactiveSlot;
				FurnitureInstance furnitureInstance;
				interactiveSlot = this.GetMemoryValue<InteractiveSlot>(Node.FurnitureKey, null);
				if (interactiveSlot!=null) furnitureInstance = interactiveSlot.OwnerFurniture;
				else furnitureInstance = this.GetMemoryValue<FurnitureInstance>(Node.FurnitureKey, null);
				if (furnitureInstance!=null)
				{
					// With the default ATK of 1, HP 3 becomes 2.
					furnitureInstance.HP-=Node.ATK;
					if (furnitureInstance.IsDestroy)
					{
						furnitureIsDestroy = true;
					}
					else
					{
						furnitureIsDestroy = false;
					}
				}
				End();
			}

			protected override void OnEnd()
			{
				if (furnitureIsDestroy)
				{
					OutPutNodeName = "FurnitureIsDestroy";
				}
				else OutPutNodeName = "FurnitureSurvive";
			}
		}
	}
}
