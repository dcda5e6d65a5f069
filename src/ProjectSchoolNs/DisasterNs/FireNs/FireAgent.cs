/*
 * A FireAgent is one burning unit. Its constructor spawns the fire particle object and registers
 * the agent with ObjectManager. It also adds the agent to the module's tree and caches the map
 * block under the fire. The module drives Update each tick: intensity grows by the target's fire
 * coefficient, and rain lowers it when the block is outdoors. Each tick also damages the target,
 * dirties the area around it, queues nearby furniture into AddfiresList, wears down the building
 * cell and periodically alerts nearby characters. Update never destroys the agent itself; it
 * queues it in removeFireList, and DestroyFire undoes the constructor's registrations.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using PlaceFinderTools;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Pool;

namespace ProjectSchoolNs.DisasterNs.FireNs
{
	public class FireAgent : IObject, I_FollowableTarget
	{
		/// <summary>
		/// Resolved through the DisasterModule singleton on every access rather than cached.
		/// </summary>
		public FireModule module
		{
			get
			{
                return FrameworkNs.Module<DisasterModule>.Instance.FireModule;
			}
		}
		/// <summary>
		/// Emission rate is clamped to 0–10 and shape radius to 0–3, so intensity 5 gives rate 5
		/// and radius 3. The tree bounds are in grid space, intensity wide on x and z. The first
		/// alert fires after half the cooldown: 5 seconds with the default of 10.
		/// </summary>
		public FireAgent(I_Unit fireTarget, float inltFireIntensity = 0f)
		{
			this.fireTarget = fireTarget;
			this.fireIntensity = inltFireIntensity;
			this.fireObject = Zennerix.ObjectTable.GetGameObjectDataInstance("FireObject", null, false);
			this.fireFx = this.fireObject.GetComponent<ParticleSystem>();
			this.fireObject.transform.position = fireTarget.GetPosition();
			this.FxEmission = this.fireFx.emission;
			this.FxShape = this.fireFx.shape;
            this.FxEmission.rateOverTime = Mathf.Clamp(this.fireIntensity, 0, 10);
			this.FxShape.radius = Mathf.Clamp(this.fireIntensity, 0, 3);
			Singleton<ObjectManager>.Instance.Register(this);
			this.AlertsCoolDown = module.config.AlertsCoolDownTime / 2;
			module.tree.Add(this, new Bounds(TiledMapTransfrom.WorldPosToGridPos(fireTarget.GetPosition()), new Vector3(fireIntensity, 1, fireIntensity)));
			block = FrameworkNs.Module<MapModule>.Instance.GetBlock(TiledMapTransfrom.WorldPosToGridPosToVector3Int(GetPosition()));
		}

		public void Update(float dt, bool canSpread)
		{
			// Only a strictly negative intensity ends the fire; zero keeps burning.
			if (this.fireIntensity < 0f)
			{
				module.removeFireList.Add(this);
				return;
			}
			this.fireIntensity += this.fireTarget.FireCoefficient * dt;
			// Rain reduces intensity only when there is no block or the block is not marked
			// inside.
			if (block == null || !block.inside)
			{
				this.fireIntensity -= Module<TennkiModule>.Instance.Weater.rainIntensity * dt;
			}
			this.fireTarget.HP -= this.fireIntensity * dt * module.config.HpDamageMul;
			this.FxEmission = this.fireFx.emission;
			this.FxShape = this.fireFx.shape;
			if (this.fireTarget.HP <= 0f || fireTarget.IsDestroy)
			{
				module.removeFireList.Add(this);
				return;
			}
			Vector3 worldPos = this.fireTarget.GetPosition();
			Vector3Int gridPos = TiledMapTransfrom.WorldPosToGridPosToVector3Int(worldPos);
			// Grid y is divided by 2.5 and rounded, so 5 becomes 2. This level is used for the
			// dirty area, the spread filter and building damage.
			gridPos.y = Mathf.RoundToInt(gridPos.y / 2.5f);
			Module<MapModule>.Instance.CleanlinessSubModule.SerDirtyArea(gridPos, 3, 0f, 0.3f, module.config.fireWreckage);

            //燃烧
            this.FxEmission.rateOverTime = Mathf.Clamp(this.fireIntensity, 0, 10);
			this.FxShape.radius = Mathf.Clamp(this.fireIntensity, 0, 3);
			// Spreading needs both the caller's permission and intensity strictly above
			// DiffusionIntensity.
			if (canSpread && this.fireIntensity > module.config.DiffusionIntensity)
			{
                FireNearFurniture(worldPos, gridPos.y);
            }
            //伤害建筑
            FireBuilding(gridPos, dt, fireIntensity);

            this.AlertsCoolDown -= dt;
			if (this.AlertsCoolDown < 0f)
			{
				this.Alert();
			}
		}

		/// <summary>
		/// Resets the cooldown, then gathers characters inside a box of AlertsRange on x and z. For
		/// each character in school it tries up to 5 random points within ±20 on x and z. A point
		/// is accepted if no fire lies within FindFire(testPos, 20, 1) and a nav-mesh path links it
		/// to the character. Otherwise the first school gate is used.
		/// </summary>
		private void Alert()
		{
			this.AlertsCoolDown = module.config.AlertsCoolDownTime;
			HashSet<CharacterEntity> hashSet = CollectionPool.GetHashSet<CharacterEntity>();
			FrameworkNs.Module<CharacterModule>.Instance.GetNearbyCharacter(this.fireTarget.GetPosition(), new Vector3(module.config.AlertsRange, 1f, module.config.AlertsRange), hashSet, -1);
			if (hashSet != null && hashSet.Count > 0)
			{
				foreach (CharacterEntity characterEntity in hashSet)
				{
					if (characterEntity.IsInSchool)
					{
						Vector3 safeArea = default(Vector3);
						bool foundSafeArea = false;
						for (int i = 0; i < 5; i++)
						{
							var testPos = characterEntity.Position + new Vector3(RandomUtil.Range(random, -20f, 20f), 0, RandomUtil.Range(random, -20f, 20f));
                            if (module.FindFire(testPos, 20f, 1f).Count == 0 && FrameworkNs.Module<MapModule>.Instance.NavMeshSubModule.CalculatePath(testPos, characterEntity.Position, path))
							{
								safeArea = testPos;
								foundSafeArea = true;
								break;
							}
						}
						if(!foundSafeArea)
						{
							safeArea = FrameworkNs.Module<MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position;
						}
						// The behaviour groups receive the safe point as "RunPoint" and this fire
						// as "fire".
						CharacterBehaviour.MemoryLink[] links = new CharacterBehaviour.MemoryLink[]
						{
							new CharacterBehaviour.MemoryLink(safeArea, "RunPoint"),
							new CharacterBehaviour.MemoryLink(this, "fire"),
						};
						// Students with the configured tag evacuate and other students run.
						// Teachers and other staff fight the fire, and any other job gets no
						// behaviour.
						if (characterEntity.Job is Student)
						{
							if (characterEntity.CharacterInfo.Tags.ContainsKey(this.module.config.Tag.TagID))
							{
								characterEntity.AddBehaviourGroup(this.module.config.evacuationBehaviopur, links, -1f, -1f);
							}
							else
							{
								characterEntity.AddBehaviourGroup(this.module.config.runBehaviopur, links, -1f, -1f);
							}
						}
						else if (characterEntity.Job is Teacher || characterEntity.Job is OtherStaff)
						{
							characterEntity.AddBehaviourGroup(this.module.config.outfireBehaviopur, links, -1f, -1f);
						}
					}
				}
			}
			CollectionPool.Recycle(hashSet);
		}
		
		/// <summary>
		/// Rejects furniture with no fire coefficient and furniture already burning. Furniture on
		/// another level than Y is rejected 80% of the time, so it passes about one in five checks.
		/// </summary>
		public class FireOctreeFilter : Octree.IOctreeFilter<FurnitureInstance>
		{
			public int Y;
			public bool IsPassed(FurnitureInstance obj)
			{
				if (obj.FireCoefficient <= 0) return false;
				if (FrameworkNs.Module<DisasterModule>.Instance.FireModule.fires.ContainsKey(obj)) return false;
                if (obj.pos.y != Y && random.NextDouble() < 0.8)
				    return false;
				return true;
			}
		}
		/// <summary>
		/// One filter is shared by all agents, and FireNearFurniture sets Y before each search.
		/// </summary>
		static FireOctreeFilter fireOctreeFilter = new FireOctreeFilter();
		private static System.Random random = new System.Random((int)DateTime.Now.Ticks);
		private NavMeshPath path = new NavMeshPath();
		private PlaceFinderTools.FindPlaceByMapData finder = new FindPlaceByMapData();
		/// <summary>
		/// Found furniture is not lit here; each item is queued into the module's AddfiresList as
		/// (item, 0).
		/// </summary>
		private void FireNearFurniture(Vector3 position,int y)
		{
			List<FurnitureInstance> furnitureInstances = CollectionPool<List<FurnitureInstance>, FurnitureInstance>.Get();
			fireOctreeFilter.Y = y;
			Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByPos(position, furnitureInstances, fireOctreeFilter, module.config.DiffusionRange);
			foreach (var item in furnitureInstances)
            {
                module.AddfiresList.Add((item, 0));
            }
            CollectionPool<List<FurnitureInstance>, FurnitureInstance>.Release(furnitureInstances);
		}
		public UnityExtensions.GameObjectPool pool
		{
			get
			{
				return SingletonMonoBehaviour<PoolManager>.Instance.GameObjectPool;
			}
		}
		/// <summary>
		/// Skips cells the map says cannot be damaged. X and z are then pushed to an even value by
		/// adding x % 2: 3 becomes 4 and 4 stays 4.
		/// </summary>
		void FireBuilding(Vector3Int GridPosition, float dt, float fireIntensity)
        {
			if (!Module<MapModule>.Instance.CanDamage(GridPosition)) return;
			GridPosition.x += GridPosition.x % 2;
			GridPosition.z += GridPosition.z % 2;
			Building building = Module<MapModule>.Instance.GetBuilding(GridPosition);
			// No building at the cell drops any leftover damage entry for it.
			if (building == null)
			{
				Module<DisasterModule>.Instance.BuildingDamageDataDic.Remove(GridPosition);
				return;
			}
			// Cells with structural strength of 1 or more take no fire damage.
			if (building.styleDict[GridPosition].structuralStrength >= 1) return;
			if(!Module<DisasterModule>.Instance.BuildingDamageDataDic.ContainsKey(GridPosition))
				Module<DisasterModule>.Instance.BuildingDamageDataDic[GridPosition] = new DisasterModule.BuildingDamageData(building, GridPosition, Vector2.one);
			// The damage entry is created on first hit. At intensity 20, dt 1 and the default
			// multiplier 0.05, the cell loses 1 HP.
			Module<DisasterModule>.Instance.BuildingDamageDataDic[GridPosition].HP -= dt * fireIntensity * module.config.buildingDamageMul;
		}
        intBound buildBound4x4 { get { var bound = default(intBound); bound.pos -= new Vector3Int(1, 0, 1); bound.size += new Vector3Int(2, 1, 2); return bound; } }
		/// <summary>
		/// Undoes the constructor's registrations and destroys the particle object. It sets the
		/// flag that IsDestroy reports.
		/// </summary>
		public void DestroyFire()
		{
			Singleton<ObjectManager>.Instance.Unregister(this);
			module.tree.Remove(this);
			Helpers.DestroySelf(this.fireObject);
			isDestory = true;
		}
		public bool IsDestroy { get { return isDestory; } }
		public Vector3 GetPosition()
		{
            // A missing target yields the zero vector rather than throwing.
            if (fireTarget == null) return default(Vector3);
			return this.fireTarget.GetPosition();
		}
		//直接引用的对象
		public I_Unit fireTarget;
		//火的预制体
		public GameObject fireObject;
		//火的特效
		public ParticleSystem fireFx;
		//火发出光子的粒子系统
		public ParticleSystem.EmissionModule FxEmission;

		public ParticleSystem.ShapeModule FxShape;
		Zennerix.Map.Block block;



		/// <summary>
		/// Counts down by dt in Update, and Alert resets it to the full cooldown.
		/// </summary>
		private float AlertsCoolDown;
		public float fireIntensity;
		public bool isDestory;
	}
}
