/*
 * Lets an interactive slot occasionally produce a harvest. Each finished interaction rolls against
 * probability, and on success increments count and feeds a single lazily created
 * ContrabandHarvestTitle balloon, which is destroyed with the furniture.
 */
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.MapNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
	public class HarvestFurnitureBehaviour : FurnitureBehaviour
	{
		public InteractiveSlot slot;
		public float balloonHeight = 2;
		[ProjectSchoolNs.GameItemNs.ItemSelector]

		public long itemID;

		public float probability;
		ContrabandHarvestTitle balloon;

		internal int count = 0;

		protected override void OnInit()
		{
			base.OnInit();
			slot.onEndInteract += (_) =>
				{
					// Rolls in [0,1], so probability 0.3 passes about 30% of interactions and
					// values of 1 or more always pass.
					if (Random.Range(0, 1f) > probability)
					{
						return;
					}
					CreateOne();
				};
		}

		public override void OnFurnitureDestory()
		{
			base.OnFurnitureDestory();

			if (balloon)
			{
				balloon.gameObject.DestroySelf();
			}
		}

		void CreateOne()
		{
			count++;
			if (!balloon)
			{
				balloon = ObjectTable.GetUIDataInstanceComponment<ContrabandHarvestTitle>(null, UILayer.SceneUI, null);
			}
			balloon.SetData(this);

		}
	}
}
