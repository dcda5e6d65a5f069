/*
 * Gives every character found in range of the triggering object a configured behaviour, passing
 * the object as InteractiveTarget memory when it is furniture. Unlike the cleaning variant, it
 * checks neither dirt nor priority and does not stop after the first character. Deserialization
 * migrates the legacy Guid field into the long BehaviourId. GenDefaultConfigOnTick fills in a
 * preset of one character, radius 8 and placeholder text memory.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.FrameworkExNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace Zennerix.Map.Object
{
	public class RangeAddBehaviour : RangeablePlaceableEvent, ISerializationCallbackReceiver
	{
		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			// Converts the obsolete Guid only while no long id is set, so an explicit BehaviourId
			// is never overwritten.
			if (this.BehaviourId == 0L && this.behaviour != Guid.Empty)
			{
				this.BehaviourId = Utilities.ConvertGuid2Int64(this.behaviour);
			}
		}

		public override void Excuate(I_FollowableTarget furniture)
		{
			if (this.BehaviourId == 0L)
			{
				return;
			}
			if (!Module<CharacterModule>.Instance.CharacterBehaviourSubModule.IsValidBehaviour(this.BehaviourId))
			{
				Log.FLogger.LogError(string.Format("添加了一个不存在的行为: {0}", this.BehaviourId), null);
				return;
			}
			CharacterBehaviour.MemoryLink[] array = null;
			FurnitureInstance furnitureInstance = furniture as FurnitureInstance;
			// Configured memory links are copied with the furniture appended last under
			// InteractiveTarget; for a target that is not furniture, the links stay null and the
			// configured memory is not passed on.
			if (furnitureInstance != null)
			{
				if (this.memory == null)
				{
					array = new CharacterBehaviour.MemoryLink[1];
					array[0] = new CharacterBehaviour.MemoryLink(furnitureInstance, "InteractiveTarget");
				}
				else
				{
					array = new CharacterBehaviour.MemoryLink[this.memory.Length + 1];
					for (int i = 0; i < this.memory.Length; i++)
					{
						array[i] = this.memory[i];
					}
					array[array.Length - 1] = new CharacterBehaviour.MemoryLink(furnitureInstance, "InteractiveTarget");
				}
			}
			// FindRangeCharacter fills the pooled list, and the finally block releases it even if
			// adding a behaviour throws.
			CollectionPool.Scope<List<CharacterEntity>> collectionScope = CollectionPool.GetCollectionScope<List<CharacterEntity>>();
			try
			{
				this.FindRangeCharacter(furniture.GetPosition(), collectionScope.Collection);
				List<CharacterEntity>.Enumerator enumerator = collectionScope.Collection.GetEnumerator();
				while (enumerator.MoveNext())
				{
					CharacterEntity characterEntity = enumerator.Current;
					characterEntity.AddBehaviourGroupById(this.BehaviourId, array, -1f, -1f);
				}
			}
			finally
			{
				collectionScope.Dispose();
			}
		}

		public void GenDefaultConfigOnTick()
		{
			// The preset targets one character within radius 8, with localized trigger and finish
			// texts and a value of 1 in memory.
			this.maxFindCharacterCount = 1;
			this.memory = new CharacterBehaviour.MemoryLink[]
			{
				new CharacterBehaviour.MemoryLink(new I18nString
				{
					Value = "在这里输入触发时文本"
				}, "triggerText"),
				new CharacterBehaviour.MemoryLink(new I18nString
				{
					Value = "在这里输入交互完成文本"
				}, "triggerFinishText"),
				new CharacterBehaviour.MemoryLink(1f, "value")
			};
			this.spreadRadius = 8;
			this.BehaviourId = 5136194302510901948L;
		}

		/// <summary>
		/// Legacy id, read only by OnAfterDeserialize to fill BehaviourId.
		/// </summary>
		[Obsolete("废弃")]
		[SerializeField]
		[HideInInspector]
		private Guid behaviour;

		[Tooltip("家具会加入memory中, 叫InteractiveTarget")]
		[CharacterBehaviourSelecter]
		public long BehaviourId;

		[I18nText(true)]
		public CharacterBehaviour.MemoryLink[] memory;
	}
}
