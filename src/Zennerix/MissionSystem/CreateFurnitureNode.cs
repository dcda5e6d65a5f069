/*
 * Places one piece of furniture on the grid, either next to an interactive slot of a chosen type
 * or at the position of the mission's stored event circle. For a slot, it starts from the slot's
 * grid cell. While the ground layer there is taken, it draws another cell from the cells occupied
 * by the slot's owner, with closer cells more likely. It then creates the furniture with a random
 * facing and the input quality. It stores that quality's rank text in the mission property
 * "furniture rank" and optionally spawns the effect at the cell.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
	class CreateFurnitureNode : MissionActionNode
	{
		public enum PlaceType
		{
			InteractiveSlot = 0,
			EventCircle = 1,
		}
		public PlaceType placeType;
		public InteractiveSlotSelector interactiveSlotType;
		public Furniture furniture;
		public GameObject CreatEffect;
		public float quality;
		protected override void OnAction(string portName, ref NodeStateType state)
		{
			Vector3Int pos;
			// The int overload of Random.Range excludes its upper bound, so the facing is one of 0
			// to 3.
			FourDirIndex dir = (FourDirIndex)Random.Range(0, 4);
			float quality;
			switch (placeType)
			{
				case PlaceType.InteractiveSlot:
					if (!Module<MapModule>.Instance.MapFurnitureSubModule.SlotDic.ContainsKey(interactiveSlotType.InteractiveSlotTypeID))
					{
						return;
					}
					Zennerix.Map.InteractiveSlot interactiveSlot = Module<MapModule>.Instance.MapFurnitureSubModule.FindInteractiveSlotByTypeAndPos(interactiveSlotType, default(Vector3));
					if (!interactiveSlot)
					{
						return;
					}

					Vector3Int slotPos = interactiveSlot.transform.position.WorldPosToGridPosToVector3Int();
					pos = slotPos;
					var candidates = new System.Collections.Generic.List<(Vector3Int pos, float weight)>();
					foreach (var local in interactiveSlot.OwnerFurniture.Owner.Occupy)
					{
						// The weight is 1 / (1 + distance): the slot's own cell gets 1 and a cell
						// 3 units away gets 0.25.
						candidates.Add((local, 1f / (1 + (local - slotPos).magnitude)));
					}
					// Each drawn cell is removed, so the loop ends; if every candidate is taken,
					// nothing is created.
					while (Module<MapModule>.Instance.GetFurniture(pos, Zennerix.Map.Block.FurnitureSlot.ground) != null)
					{
						if (candidates.Count == 0)
						{
							return;
						}

						var index = ProbabilityTool.GetCurOneIndex(candidates, p => p.weight);
						pos = candidates[index].pos;
						candidates.RemoveAt(index);
					}
					break;
				case PlaceType.EventCircle:
					pos = CurrentMission.porperty.GetPorpertyValue("EventCircle", (EventCircle.EventCircleInstanceV2)null).GetPosition().WorldPosToGridPosToVector3Int();
					break;
				default:
					return;
			}
			// The "quality" input port, when connected, overrides the field; the local variable
			// shadows the field.
			quality = GetInputValue("quality", this.quality);
			var f = Module<MapModule>.Instance.MapFurnitureSubModule.CreateNewFurniture(furniture.Id, pos, dir.ToDirAxis(), Vector3.one);
			f.quality = quality;
			CurrentMission.porperty.SetPorperty("furniture rank", TextTable.QualityLevelRankText(GameMathTools.GetLevelRank(quality)));
			if (CreatEffect)
			{
				var effect = Object.Instantiate(CreatEffect);
				effect.transform.position = pos;
				effect.transform.localScale = new Vector3(1, 1, 1);
			}
		}
	}

}
