/*
 * When a placed object fires, sends one nearby character into a configured cleaning behaviour.
 * Several conditions must all hold first: the map is loaded, the behaviour id is set and valid,
 * the last recruited character is not already busy with this target, and some grid point within
 * the spread radius is dirtier than the threshold. Characters in range are tried in ascending
 * order of current behaviour priority. The first one whose current behaviour becomes the requested
 * one is remembered, and the loop ends there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Zennerix.Map.Object
{
	public class CallCleanBehaviour : RangeablePlaceableEvent
	{
		public override void Excuate(I_FollowableTarget target)
		{
			if (!Module<MapModule>.Instance.MapIsLoaded)
			{
				return;
			}
			if (this.BehaviourId == 0L)
			{
				return;
			}
			if (!Module<CharacterModule>.Instance.CharacterBehaviourSubModule.IsValidBehaviour(this.BehaviourId))
			{
				Log.FLogger.LogError(string.Format("添加了一个不存在的行为: {0}", this.BehaviourId), null);
				return;
			}
			// Skips when the character recruited last time is still on this same object, either as
			// its InteractiveTarget or as the owner of its StartPoint slot, so no second character
			// is sent while that one works here.
			if (this.lastCharacter?.currentBehaviour != null)
			{
				if (this.lastCharacter.currentBehaviour.Memory.TryGet<FurnitureInstance>("InteractiveTarget", null) == target)
				{
					return;
				}
				if (this.lastCharacter.currentBehaviour.Memory.TryGet<InteractiveSlot>("StartPoint", null)?.OwnerFurniture == target)
				{
					return;
				}
			}
			bool hasDirtyPoint = false;
			// Scans points around the target's grid cell up to spreadRadius and stops at the first
			// in-map block whose Cleanliness is below maxCleanliness; with the default, 0.6 counts
			// as dirty while 0.75 does not.
			foreach (Unity.Mathematics.int3 point in PlaceFinderTools.PlaceFinder.PointSearchNoGC(TiledMapTransfrom.WorldPosToGridPosToInt3(target.GetPosition()), this.spreadRadius))
			{
				if (Module<MapModule>.Instance.CheckPointInMap(point) && Module<MapModule>.Instance.GetBlock(point).Cleanliness < this.maxCleanliness)
				{
					hasDirtyPoint = true;
					break;
				}
			}
			if (!hasDirtyPoint)
			{
				return;
			}
			CharacterBehaviour.MemoryLink[] memoryLinks = null;
			FurnitureInstance furnitureInstance = target as FurnitureInstance;
			if (furnitureInstance != null)
			{
				// The configured memory links are copied and the furniture is appended last as
				// InteractiveTarget; for a target that is not furniture, the links stay null.
				if (this.memory == null)
				{
					memoryLinks = new CharacterBehaviour.MemoryLink[1];
					memoryLinks[0] = new CharacterBehaviour.MemoryLink(furnitureInstance, "InteractiveTarget");
				}
				else
				{
					memoryLinks = new CharacterBehaviour.MemoryLink[this.memory.Length + 1];
					for (int j = 0; j < this.memory.Length; j++)
					{
						memoryLinks[j] = this.memory[j];
					}
					memoryLinks[memoryLinks.Length - 1] = new CharacterBehaviour.MemoryLink(furnitureInstance, "InteractiveTarget");
				}
			}
			CollectionPool.Scope<List<CharacterEntity>> collectionScope = CollectionPool.GetCollectionScope<List<CharacterEntity>>();
			try
			{
				this.FindRangeCharacter(target.GetPosition(), collectionScope.Collection);
				// Idle characters count as priority 0 and go first; adding a behaviour may not
				// make it current, so the loop continues until one character actually switches to
				// BehaviourId.
				foreach (CharacterEntity character in collectionScope.Collection.OrderBy((CharacterEntity c) => c.currentBehaviour?.Priority ?? 0f))
				{
					character.AddBehaviourGroupById(this.BehaviourId, memoryLinks, -1f, -1f);
					long? currentBehaviourId = character.currentBehaviour?.Id;
					if (currentBehaviourId == this.BehaviourId)
					{
						this.lastCharacter = character;
						break;
					}
				}
			}
			finally
			{
				// Returns the pooled list even when a call above throws.
				collectionScope.Dispose();
			}
		}

		/// <summary>
		/// Blocks below this cleanliness count as dirty.
		/// </summary>
		public float maxCleanliness = 0.75f;

		[Tooltip("家具会加入memory中, 叫InteractiveTarget")]
		[CharacterBehaviourSelecter]
		public long BehaviourId;

		[I18nText(true)]
		public CharacterBehaviour.MemoryLink[] memory;

		/// <summary>
		/// Character from the last successful assignment, checked at the start of the next call to
		/// avoid sending a duplicate.
		/// </summary>
		private CharacterEntity lastCharacter;
	}
}
