/*
 * Shows a scene icon, with an optional FMOD sound, above each character found in range of the
 * triggering object.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.LogNs;

namespace Zennerix.Map.Object
{
	public class RangeShowSceneIcon : RangeablePlaceableEvent
	{
		[SceneIconElementSelecter]
		public Guid balloonKey;

		[EventRef]
		public string balloonAudio;

		public override void Excuate(I_FollowableTarget furniture)
		{
			using (CollectionPool.Scope<List<CharacterEntity>> pooledScope = CollectionPool.GetCollectionScope<List<CharacterEntity>>())
			{
				// A failure during the search is logged rather than rethrown, and icons are still
				// created for whatever characters the list already holds.
				try
				{
					this.FindRangeCharacter(furniture.GetPosition(), pooledScope.Collection);
				}
				catch (Exception exception)
				{
					Log.FLogger.LogException(exception);
				}
				List<CharacterEntity>.Enumerator enumerator = pooledScope.Collection.GetEnumerator();
				while (enumerator.MoveNext())
				{
					SceneIconElementGroup.CreateSingleIcon(this.balloonKey, enumerator.Current, this.balloonAudio, default(UnityEngine.Vector3), 1f, true);
				}
			}
		}

		/// <summary>
		/// The preset targets one character within radius 4 and uses the icon looked up by name in
		/// the global scene icon table.
		/// </summary>
		public void GenDefaultConfigOnBuild()
		{
			this.maxFindCharacterCount = 1;
			this.balloonKey = SceneIconConfig.globalTable.SceneIconElementNameDic["满意"].guid;
			this.spreadRadius = 4;
		}
	}
}
