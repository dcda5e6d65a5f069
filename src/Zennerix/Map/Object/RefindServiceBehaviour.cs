/*
 * Pulls characters in range out of a given facility service when they sit too far back in a slot's
 * character list. Their interaction with the slot is ended and their current behaviour goes back
 * to its root.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.Map.Object
{
	public class RefindServiceBehaviour : RangeablePlaceableEvent
	{
		public override void Excuate(I_FollowableTarget target)
		{
			using (CollectionPool.Scope<List<CharacterEntity>> collectionScope = CollectionPool.GetCollectionScope<List<CharacterEntity>>())
			{
				this.FindRangeCharacter(target.GetPosition(), collectionScope.Collection);
				List<CharacterEntity>.Enumerator enumerator = collectionScope.Collection.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CharacterEntity characterEntity = enumerator.Current;
					if (characterEntity.currentBehaviour != null)
					{
						InteractiveSlot interactiveSlot = characterEntity.Hosting?.curSlot;
						FacilityService facilityService;
						// Only characters with a current behaviour, hosted in a slot whose type
						// maps to a service with id serviceToBreak, are considered.
						if (interactiveSlot && Module<FacilityServiceModule>.Instance.slotServiceDict.TryGetValue(interactiveSlot.Type.InteractiveSlotTypeID, out facilityService) && facilityService.Id == this.serviceToBreak)
						{
							// The position in CurrentCharacter must reach breakThreshold, clamped
							// to at least 1; with the default of 2, positions 0 and 1 stay and
							// position 2 onward are removed, and a threshold of 0 still keeps
							// position 0.
							if (interactiveSlot.CurrentCharacter.IndexOf(characterEntity.Hosting) >= Mathf.Max(1, this.breakThreshold))
							{
								interactiveSlot.EndInteractive(characterEntity.Hosting);
								characterEntity.currentBehaviour.BackToRoot();
							}
						}
					}
				}
			}
		}

		[FacilityServiceSelector]
		public long serviceToBreak;

		public int breakThreshold = 2;
	}
}
