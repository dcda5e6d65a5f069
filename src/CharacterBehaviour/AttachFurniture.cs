/*
 * Event effect that hangs an item on a piece of furniture. The furniture is either found near a
 * position by furniture type or given directly as a followable target. In both item paths the item
 * is first taken out of the school bag if it is there, then attached with the configured hold
 * style name. The Invoke overloads that receive no item do nothing.
 */
using System;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.MissionSystem;
using Zennerix.Common;
using Zennerix.GameItemSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using ProjectSchoolNs.CharacterNs;

namespace CharacterBehaviour
{
	public class AttachFurniture : PositionEventEffect, FollowableEventEffect
	{
		public FurnitureTypeSelector type;
		public string holdStyle;
		public override void Invoke(Vector3 position, float range)
		{
			
			
		}

		public void Invoke(I_FollowableTarget target)
		{
			
		}

		public override void InvokeFromItem(Vector3 position, float range,GameItemInstance useItem)
		{
			// Searches within range of the position for furniture of the selected type; if none is
			// found, the item is left as it is.
			var find= FrameworkNs.Module<MapModule>.Instance.MapFurnitureSubModule.FindFurnitureByTypeAndPos(type.FurnitureTypeID, position, range);
			if(find!=null)
	        {
	            if (FrameworkNs.Module<SchoolBagModule>.Instance.SchoolgameItem.Contains(useItem))
	                FrameworkNs.Module<SchoolBagModule>.Instance.RemoveItem(useItem);
	            useItem.AttchFurnitureByHoldStyleName(find, this.holdStyle);
	        }
		
		}

		public void InvokeFromItem(I_FollowableTarget target, GameItemInstance useItem)
		{
	        if(target!=null)
	        {
	            var item = target as FurnitureInstance;
	            if (item != null)
	            {
	                if (FrameworkNs.Module<SchoolBagModule>.Instance.SchoolgameItem.Contains(useItem))
	                    FrameworkNs.Module<SchoolBagModule>.Instance.RemoveItem(useItem);
	                useItem.AttchFurnitureByHoldStyleName(item, this.holdStyle);
	            }
	        }
	      
		}
	}
}
