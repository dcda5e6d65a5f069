/*
 * Tracks whether a fire or earthquake is under way and resets the per-disaster damage counters and
 * organization damage each time one starts. OnCreate builds the fire and earthquake submodules.
 * OnStart loads the config, subscribes to their start and end events and creates the rescue
 * balloon pool, so members that read config or the pool need OnStart to have run.
 * BuildingDamageData holds a building cell's hit points and reports damage to nearby organizations
 * when they drop below zero. DisasterModuleConfig holds the tunable limits and materials.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.DisasterNs.EarthquakeNs;
using ProjectSchoolNs.DisasterNs.FireNs;
using UnityEngine;
using ProjectSchoolNs.UINs;
using FrameworkNs.PoolNs;
using Helpers2;
using Zennerix.Map.Object;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.TimeNs;
using System;
using System.Collections.Generic;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Utilities;

namespace ProjectSchoolNs.DisasterNs
{
    /// <summary>
    /// 灾难模块，负责管控灾难的流程
    /// </summary>
    public class DisasterModule : Module<DisasterModule>
    {
        private FireModule fireModule;
        private EarthquakeModule earthquakeModule;
        private DisasterModuleConfig config;
        /// <summary>
        /// Both counters are reset to zero in OnDisasterStart and compared against the per-disaster
        /// limits in CanBrokenFurniture and CanBrokenFacility.
        /// </summary>
        public byte CurrentBrokenFurnitureNumber; //目前已经损坏的家具数量
        public byte CurrentBrokenFacilityNumber; //目前已经损坏的设施数量

        public Action onNeedRescue;

        protected override IReadOnlyList<ISubModule> readOnlySubModules => subModuleCollection;
        public FireModule FireModule => fireModule;
        public EarthquakeModule EarthquakeModule => earthquakeModule;

        
        /// <summary>
        /// Reads both submodules, which exist only once OnCreate has run.
        /// </summary>
        public bool isInDisaster => fireModule.hasFire || earthquakeModule.isEarthquaking;

        public DisasterModuleConfig Config => config;

        protected override void OnCreate()
        {
            // The collection is given its owner before any submodule is added to it.
            subModuleCollection.SetOwner(this);

            subModuleCollection.AddSubModule(fireModule = new FireModule());
            subModuleCollection.AddSubModule(earthquakeModule = new EarthquakeModule());
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Config is only assigned here, so CanBrokenFurniture, CanBrokenFacility and
            // canAddRescueBalloon must not be read before OnStart.
            config = GetConfig<DisasterModuleConfig>();

            earthquakeModule.OnEarthquakeStart += OnDisasterStart;
            earthquakeModule.OnEarthquakeEnd += OnDisasterEnd;

            // OnNewFireHappened is raised for every newly lit target, not just the first, so each
            // new fire runs OnDisasterStart again and resets the counters while a fire is already
            // burning.
            fireModule.OnNewFireHappened += OnDisasterStart;
            fireModule.OnFireEnd += OnDisasterEnd;

            // The factory makes balloons with no target and a float.MaxValue duration, so they
            // stay up until returned to the pool; the "as" cast yields null if the UI system
            // returns another balloon type.
            rescueBalloonPool =
                new ObjectPool<RescueBalloon>(() =>
                    Module<UIBalloonSystem>.Instance.CreateUIBalloon(new BalloonParameter(target: null,
                        duration: float.MaxValue ,
                        messageballoon: "RescueBalloon")) as RescueBalloon);
        }

        /// <summary>
        /// Keyed by grid position, one entry per damaged building cell.
        /// </summary>
        public readonly Dictionary<Vector3Int, BuildingDamageData> BuildingDamageDataDic =
            new Dictionary<Vector3Int, BuildingDamageData>();

        public class BuildingDamageData : I_Unit,I_Fireable, IDestroyable
        {
            public Building building;
            public Vector3Int gridPosition;
            public BuildingStyleV2 style;
            public bool wallWreckageGenerated;

            public bool IsDestroy { get; set; }
            public float FireCoefficient { get; set; }

            public float HP
            {
                
                get => hp;
                // Destruction triggers only once: IsDestroy is set on the first drop below zero,
                // so later negative values don't call TakeDamage again.
                set
                {
                    hp = value;
                    if (HP < 0 && IsDestroy == false) //建筑物属性的血量<0就代表销毁
                    {
                        IsDestroy = true;
                        foreach (var org in orgs)
                        {
                            org.TakeDamage();
                        }
                    }
                }
            }

            private float hp;
            public float MaxHP { get; set; }
            readonly List<Organization> orgs = new();

            /// <summary>
            /// Starting HP is the style's MaxHp scaled by a random factor; for example MaxHp 100
            /// with range (0.8, 1.2) gives between 80 and 120.
            /// </summary>
            public BuildingDamageData(Building building,Vector3Int gridPosition,Vector2 hpRandomRange)
            {
                this.building = building;
                this.gridPosition = gridPosition;
                style = building.styleDict[gridPosition];
                hp = style.MaxHp * UnityEngine.Random.Range(hpRandomRange.x, hpRandomRange.y);

                // Walks the 2x2 cells from gridPosition at offsets (0,0), (1,0), (0,1) and (1,1),
                // collecting the organization of each room's facility; an organization reached
                // through more than one cell is added once per cell and receives TakeDamage once
                // per entry.
                for (int x = 0; x < 2; x++)
                    for (int y = 0; y < 2; y++)
                    {
                        var room = Module<MapModule>.Instance.GetRoom(gridPosition + new Vector3Int(x, 0, y));
                        if(room is null) continue;
                        var org = room.facility?.organization;
                        if(org)
                            orgs.Add(org);
                    }
            }

            public Vector3 GetPosition()
            {
                return TiledMapTransfrom.GridPosToworldPos(this.gridPosition);
            }
        }
        
        /// <summary>
        /// Together with potentialNewBalloonCount this bounds the rescue balloons: with
        /// MaxRescueBalloonCount 6, 4 taken and 1 pending gives 5 &lt; 6 so another may be added,
        /// while 2 pending gives 6 and blocks it.
        /// </summary>
        public ObjectPool<RescueBalloon> rescueBalloonPool { get; private set; }

        /// <summary>
        /// 判断是否可以添加更多救援气泡
        /// </summary>
        public bool canAddRescueBalloon => rescueBalloonPool.TakeCount + potentialNewBalloonCount < config.MaxRescueBalloonCount;

        private SubModuleCollection<SubModule<DisasterModule>, DisasterModule> subModuleCollection =
            new SubModuleCollection<SubModule<DisasterModule>, DisasterModule>();

        /// <summary>
        /// With OnceMaxBrokenFurnitureCount 5, breaking is allowed while the counter is 0 to 4 and
        /// stops at 5 until the next disaster start resets it.
        /// </summary>
        public bool CanBrokenFurniture => CurrentBrokenFurnitureNumber < config.OnceMaxBrokenFurnitureCount;
        public bool CanBrokenFacility => this.CurrentBrokenFacilityNumber < config.OnceMaxBrokenFacilityCount;

        public event Action onDisasterEnd, onDisasterStart;

        /// <summary>
        /// 当前潜在的新增气泡数
        /// </summary>
        public int potentialNewBalloonCount = 0;

        /// <summary>
        /// Runs for both earthquake start and each new fire; it clears the damage counters and
        /// every Organization's damage before notifying listeners.
        /// </summary>
        void OnDisasterStart()
        {
            CurrentBrokenFurnitureNumber = 0;
            CurrentBrokenFacilityNumber = 0;

            // 重置所有组织的伤害计数
            foreach (var orgBase in Module<OrganizationModule>.Instance.OrganizationDict.Values)
            {
                if (orgBase is Organization organization)
                {
                    organization.damage = 0;
                }
            }

            onDisasterStart?.Invoke();
        }

        void OnDisasterEnd()
        {
            // The map selection is refreshed before listeners hear that the disaster ended.
            Module<MapModule>.Instance.MapSelecterSubModule.Reselect();
            onDisasterEnd?.Invoke();
        }
    }

    /// <summary>
    /// 灾难配置表
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/GamePlay/DisasterModuleConfig", fileName = "DisasterModuleConfig")]
    public class DisasterModuleConfig : ScriptableObject, IConfig
    {
        public Material BrokenFurnitureMat; //破损家具材质球
        public Material FurnitureMatInBrokenFacility;  //被破损设施上的家具材质球
        public GameObject FurnitureWreckage;
        public int MaxRescueBalloonCount = 6; //同一时刻最多可以提出的SOS
        public int MaxBrokenFurnitureCount = 20;
        public int MaxBrokenFacilityCount= 4;

        /// <summary>
        /// 一次最多损坏的家具数量
        /// </summary>
        public int OnceMaxBrokenFurnitureCount = 5;

        public int OnceMaxBrokenFacilityCount= 2;
        public float FacilityBrokenThreashold = 0.5f; //设施破损阈值
    }
}
