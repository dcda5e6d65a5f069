/*
 * Owns the vehicle path graph and the vehicles created through CreateVehicle, and drives them from
 * its update. After the map loads, it collects the static path nodes, places dynamic-node and
 * vehicle roots beside the static node root, and reads the bus capacity from the bus-park
 * furniture template. Adding or removing a node marks a dirty flag, so the next update refreshes
 * every node once. Each update also tries to spawn passers-by up to the configured count and
 * simulates every vehicle. The single bus is created lazily in the morning, and each new game day
 * destroys every vehicle that is not a passer-by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

using Object = UnityEngine.Object;

namespace ProjectSchoolNs
{
    public class VehicleModule : Module<VehicleModule>, IUpdatable
    {
        /// <summary>
        /// vehicles holds every car from CreateVehicle, and passerBys is the subset counted against
        /// config.passerbyCount; RemoveVehicle removes a car from both.
        /// </summary>
        readonly List<Vehicle> vehicles = new List<Vehicle>();
        readonly List<Vehicle> passerBys = new List<Vehicle>();
        /// <summary>
        /// CheckIsBlocked uses this to map an overlapping collider back to its car.
        /// </summary>
        public readonly Dictionary<Collider, Vehicle> colliderDict = new Dictionary<Collider, Vehicle>();
        public readonly Dictionary<CharacterEntity, Vehicle> privateCarDict = new Dictionary<CharacterEntity, Vehicle>();

        public readonly List<VehiclePathNode> pathNodes = new List<VehiclePathNode>();
        public readonly List<VehiclePathNode> teacherSpawnNodes = new List<VehiclePathNode>();
        public readonly List<VehiclePathNode> teacherParkNodes = new List<VehiclePathNode>();
        public readonly Dictionary<CommutingType,CommutingTypeConfig> commutingTypeDict = new Dictionary<CommutingType,CommutingTypeConfig>();

        /// <summary>
        /// Bit mask selecting layer 26 only, used by the spawn raycast and the vehicle overlap
        /// tests.
        /// </summary>
        public const int vehicleLayerMask = 1 << 26;
        [field: NonSerialized] public VehiclePathNode[] staticNodes { get; private set; }

        public VehicleModuleConfig config { get; private set; }
        Transform staticNodeRoot;
        /// <summary>
        /// Set by node changes and washed by RefreshPath, so any number of changes within a frame
        /// costs one refresh.
        /// </summary>
        readonly DirtyFlag dirtyFlag = new DirtyFlag();
        public Transform dynamicNodeRoot { get; private set; }
        Transform vehicleRoot;
        Vehicle bus;
        /// <summary>
        /// Stays 0 until the bus-park template is found; at 0, AddPassenger and CanTakeBus refuse
        /// every passenger.
        /// </summary>
        public int busCapacity;


        protected override void OnLoad()
        {
            base.OnLoad();

            config = GetConfig<VehicleModuleConfig>();
            commutingTypeDict.AddRange(config.commutingTypeConfigs, (c) => { return c.type; });

            dynamicNodeRoot = new GameObject("DynamicVehiclePathNodeRoot").transform;

            // Hiding the vehicle root also pauses simulation, because OnUpdate returns early while
            // the root is inactive.
            Module<CutsceneModule>.Instance.onStartCutScene += () =>
            {
                if (vehicleRoot) vehicleRoot.gameObject.SetActive(false);
            };
            Module<CutsceneModule>.Instance.onEndCutScene += () =>
            {
                if (vehicleRoot) vehicleRoot.gameObject.SetActive(true);
            };

            Module<MapModule>.Instance.OnLoadMapCompelete += () =>
            {
                try
                {
                    staticNodes = Object.FindObjectsOfType<VehiclePathNode>().Where(n => !n.isDynamic).ToArray();

                    foreach (var node in staticNodes)
                    {
                        AddNode(node);
                        // staticNodeRoot ends up as the parent of the last node found. The dynamic
                        // and vehicle roots go under its parent at its sibling index, and with no
                        // static nodes the setup throws and the catch only logs it.
                        staticNodeRoot = node.transform.parent;
                    }

                    dynamicNodeRoot.transform.parent = staticNodeRoot.parent;
                    dynamicNodeRoot.SetSiblingIndex(staticNodeRoot.transform.GetSiblingIndex());
                    vehicleRoot = new GameObject("VehicleRoot").transform;
                    vehicleRoot.transform.parent = staticNodeRoot.parent;
                    vehicleRoot.transform.localScale = Vector3.one;
                    vehicleRoot.SetSiblingIndex(staticNodeRoot.transform.GetSiblingIndex());

                    if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(config.busParkFurniture,
                            out var busParkFurniture))
                    {
                        if (busParkFurniture is Furniture bp)
                        {
                            busCapacity = bp.serviceCapacity;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            };
            
            Module<TimeModule>.Instance.OnGameDayStart += OnOnGameDayStart;
        }

        /// <summary>
        /// Washes first, then refreshes every registered node.
        /// </summary>
        void RefreshPath()
        {
            dirtyFlag.Wash();
            foreach (var node in pathNodes)
            {
                node.Refersh();
            }
        }

        public void AddNode(VehiclePathNode node)
        {
            ChangeNode(node, true);
        }

        /// <summary>
        /// Deactivates the node, clears its outgoing links, and removes links pointing to it from
        /// every registered node.
        /// </summary>
        public void RemoveNode(VehiclePathNode node)
        {
            ChangeNode(node, false);
            node.linkDict.Clear();
            foreach (var n in pathNodes)
            {
                n.RemoveLink(node);
            }
        }

        /// <summary>
        /// Adding is idempotent thanks to the Contains check; the node's active state follows add,
        /// and the spawn and park lists follow its usage flags.
        /// </summary>
        void ChangeNode(VehiclePathNode node, bool add)
        {
            void Change(List<VehiclePathNode> list)
            {
                if (add)
                {
                    if (!list.Contains(node)) list.Add(node);
                }
                else
                    list.Remove(node);
            }
            
            if (!node) return;  //可能已经被释放
            node.gameObject.SetActive(add);
            Change(pathNodes);
            if (node.usage.HasFlag(VehiclePathNodeUsage.TeacherPark))
                Change(teacherParkNodes);

            if (node.usage.HasFlag(VehiclePathNodeUsage.TeacherSpawn))
                Change(teacherSpawnNodes);
            
            dirtyFlag.SetDirty();
        
        }

        public Vehicle CreateVehicle(Vehicle prefab, VehiclePathNode node, VehicleType type)
        {
            if (!node) return null;
            if (!prefab)  return null;
            if (!prefab.carCollider)
            {
                UnityEngine.Debug.LogError($"车没有collider {prefab.name}", prefab);
                return null;
            }

            // One spawn per node per frame. A ray from 5 units above, cast 10 units down, hits any
            // vehicle-layer collider over the node, so an occupied spot refuses the spawn.
            if (Time.frameCount < node.spawnAvailableFrame) return null;
            // 上方射线拦截，防止在地底发射
            if (Physics.Raycast(new Ray(node.pos + Vector3.up * 5f, Vector3.down), 10f, vehicleLayerMask)) return null;

            node.spawnAvailableFrame = Time.frameCount + 1;

            // The new car sits under vehicleRoot at unit local scale and is registered for
            // blocking lookups; callers add passers-by to their own list.
            var vehicle = UnityEngine.Object.Instantiate(prefab);
            vehicle.transform.parent = vehicleRoot;
            vehicle.transform.localScale = Vector3.one;
            vehicle.type = type;

            vehicle.SetCurrentNode(node);
            vehicles.Add(vehicle);
            colliderDict[vehicle.carCollider] = vehicle;
            return vehicle;
        }

        /// <summary>
        /// With a bus, a seat must remain, and in the morning the bus must not have parked yet.
        /// Without a bus, spawn and park nodes must both exist.
        /// </summary>
        public bool CanTakeBus(bool isMorning)
        {
            if (bus)
            {
                if (bus.passengers.Count>=busCapacity) return false;
                return !isMorning || bus.parkingSpace == null;
            }
            else
            {
                return teacherSpawnNodes.Count > 0 && teacherParkNodes.Count > 0;
            }
        }

        /// <summary>
        /// Creates the bus lazily in the morning at a random spawn node, heading for a random park
        /// node, and parks it with the destination organization's parking lot. Failed navigation
        /// destroys it, and RemoveVehicle then clears the bus slot; CreateVehicle may still return
        /// null on a busy spawn.
        /// </summary>
        public Vehicle GetBus(bool isMorning)
        {
            if (bus) return bus;
            if (!isMorning) return null;
            bus = CreateVehicle(config.buses.Random(), teacherSpawnNodes.Random(), VehicleType.Bus);
            if (!bus) return null;
            bus.SetDestination(teacherParkNodes.Random());
            bus.onReach += dest =>
            {
                if (dest.organization && dest.organization.TryGetModule(out ParkingLotWidget parkingLot))
                {
                    parkingLot.Park(bus);
                }
            };
            
            bus.onNavigateFail += () => DestroyVehicle(bus);
            return bus;
        }

        public void RemoveVehicle(Vehicle vehicle)
        {
            vehicles.Remove(vehicle);
            passerBys.Remove(vehicle);
            colliderDict.Remove(vehicle.carCollider);
            if (vehicle == bus) bus = null;
        }

        public void DestroyVehicle(Vehicle vehicle)
        {
            if (!vehicle) return;
            Helpers.DestroySelf(vehicle.gameObject);
        }

        void IUpdatable.OnUpdate(float dt)
        {
            // Refreshes before the dt check, so path changes apply even while time is stopped.
            if (dirtyFlag)
            {
                RefreshPath();
            }

            if (dt <= 0) return;
            if (!vehicleRoot.gameObject.activeInHierarchy) return;
            
            // Tries at most one passer-by spawn every fifth frame.
            if (passerBys.Count < config.passerbyCount && Time.frameCount % 5 == 0)
            {
                var vehicle = CreateVehicle(config.passerbyCars.Random(), teacherSpawnNodes.Random(), VehicleType.Passerby);
                if (vehicle) passerBys.Add(vehicle);
            }

            foreach (var vehicle in vehicles)
            {
                if (vehicle) vehicle.Simulate(dt);
            }
        }

        void OnOnGameDayStart(int day)
        {
            try
            {
                // Iterates over a copy so removals triggered by destroying a vehicle cannot change
                // the list being enumerated.
                var list = vehicles.ToArray();
                foreach (var vehicle in list)
                {
                    if (vehicle.type != VehicleType.Passerby )
                        DestroyVehicle(vehicle);
                }
                privateCarDict.Clear();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// True when the point lies on the map edge facing any parkable road; for example, with
        /// size.x 20 and a PositiveX road, x = 19 qualifies.
        /// </summary>
        public bool IsNearRoad(Vector3Int point)
        {
            var size = Module<MapModule>.Instance.MapSize;
            var roads = Module<MapModule>.Instance.OutSideSubModule.outside.parkableRoads;

            foreach (var road in roads)
            {
                switch (road)
                {
                    case FourDirAxis.PositiveZ:
                        if (point.z == size.z - 1) return true;
                        break;
                    case FourDirAxis.PositiveX:
                        if (point.x == size.x - 1) return true;
                        break;
                    case FourDirAxis.NegativeZ:
                        if (point.z == 0) return true;
                        break;
                    case FourDirAxis.NegativeX:
                        if (point.x == 0) return true;
                        break;
                }
            }

            return false;
        }
    }
}
