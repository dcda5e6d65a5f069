/*
 * Turns a room's gate furniture and parking-space furniture into a small piece of the vehicle path
 * graph: one park node behind the gate and two entrance nodes in front of it, linked to nearby
 * road nodes and to the park node. The building happens in Refresh, which first removes the
 * previous nodes and then re-collects parking spaces and regenerates the links. Refresh runs on
 * start once the map is loaded, after a late map load, and whenever the gate or a parking space is
 * added to or removed from the room. Vehicles arriving here call Park to claim a space of their
 * type. Every node created here reports enter and exit events, so listeners learn whether a
 * vehicle is near the gate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Newtonsoft.Json;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;
using Zennerix.Map;

namespace Zennerix.OrganizationSystem
{
    public class ParkingLotWidget : ProjectSchoolNs.OrganizationalNs.OrganizationWidget
    {
        /// <summary>
        /// Created once in OnStart and reused on every Refresh; ClearAll only detaches it from the
        /// vehicle graph, while OnRelease destroys its GameObject.
        /// </summary>
        public VehiclePathNode parkNode { get; private set; }
        /// <summary>
        /// Distance from the gate to the park node, measured backwards along the gate's forward
        /// direction: with the gate at the origin facing +z and parkOffset 4, the park node sits at
        /// (0,0,-4).
        /// </summary>
        public float parkOffset;
        List<ParkingSpace> parkingSpaces = new List<ParkingSpace>();
        /// <summary>
        /// Created lazily in Refresh with exactly two entries; index 0 and index 1 get opposite
        /// link roles toward the road, so their order matters.
        /// </summary>
        private VehiclePathNode[] entranceNodes;

        #region LifeTime

        protected override void OnInit()
        {
            base.OnInit();
            parkingSpaces = new List<ParkingSpace>();
        }
        
        protected override void OnStart()
        {
            base.OnStart();

            // The park node survives across Refresh calls, so it is only made when missing; the
            // teacher and bus usage flags are both set on this one node.
            if (!parkNode)
            {
                parkNode = CreateNode();
                parkNode.usage = VehiclePathNodeUsage.TeacherPark | VehiclePathNodeUsage.BusPark;
                parkNode.name = "ParkNode";
            }
            
            // Node placement needs the gate position and the road nodes of the loaded map, so it
            // waits for the load event when the map is not ready yet.
            if (Module<MapModule>.Instance.MapIsLoaded)
            {
                Refresh();
            }
            else
            {
                Module<MapModule>.Instance.OnLoadMapCompelete += OnLoadMapCompelete;
            }
            
            // Add and remove both go to the same handler, which ignores furniture that is neither
            // the gate nor a parking space.
            organization.MapFacility.Room.onAddFurniture += OnChangeFurniture;
            organization.MapFacility.Room.onRemoveFurniture += OnChangeFurniture;
            
        }

        private void OnLoadMapCompelete()
        {
            // An exception is logged here rather than passed back into the map module's load
            // event.
            try
            {
                Refresh();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected override void OnEnd()
        {
            base.OnEnd();

            organization.MapFacility.Room.onAddFurniture -= OnChangeFurniture;
            organization.MapFacility.Room.onRemoveFurniture -= OnChangeFurniture;

            // Detaches the nodes from the vehicle graph; their GameObjects are destroyed only in
            // OnRelease.
            ClearAll();
        }

        #endregion

        private VehiclePathNode CreateNode()
        {
            // Nodes are instantiated from the vehicle config prefab under the dynamic node root
            // and flagged as dynamic; both enter and exit events re-evaluate whether a car is near
            // the gate.
            var pathNode = UnityEngine.Object.Instantiate(Module<VehicleModule>.Instance.config.nodePrefab);
            pathNode.transform.parent = Module<VehicleModule>.Instance.dynamicNodeRoot;
            pathNode.isDynamic = true;
            pathNode.organization = organization;
            pathNode.onVehicleEnter += RefreshVehicleNearGate;
            pathNode.onVehicleExit += RefreshVehicleNearGate;
            return pathNode;
        }

        private void Refresh()
        {
            // Clearing first means each call starts from a graph with none of this lot's nodes and
            // an empty parking-space list.
            ClearAll();
            
            //如果校区没有开校，就不算
            if (!organization.MapFacility.IsOpen)
            {
                // A closed facility leaves the lot with no nodes in the graph and no registered
                // spaces, so Park finds nothing and destroys any arriving vehicle.
                return;
            }
            
            if (entranceNodes == null)
            {
                entranceNodes = new VehiclePathNode[2];
                for (int nodeIndex = 0; nodeIndex < entranceNodes.Length; nodeIndex++)
                {
                    var pathNode = CreateNode();
                    pathNode.name = $"EntranceNode {nodeIndex}";
                    entranceNodes[nodeIndex] = pathNode;
                }
            }

            //激活符合条件的停车位控件
            foreach (FurnitureInstance f in organization.MapFacility.Room.FurnitureInstances)
            {
                // Only the first ParkingSpace behaviour of each furniture is taken, and each space
                // found is told which lot owns it.
                var spot = f.behaviourList.FirstT<ParkingSpace>();
                if (spot)
                {
                    parkingSpaces.Add(spot);
                    spot.parkingLot = this;
                }
            }

            // Nodes are generated after the spaces are collected; if no gate is found, the spaces
            // stay registered but no nodes enter the graph.
            GenNodes();
        }
        

        private void GenNodes()
        {
            // The gate is the first room furniture whose id matches the configured car-park gate
            // id; any further matching furniture is ignored.
            FurnitureInstance gatefur =
                organization.MapFacility.Room.FurnitureInstances.FirstOrDefault(f =>
                    f.furniture.Id == Module<VehicleModule>.Instance.config.carParkGateFurniture);

            if (gatefur == null)
            {
                return;
            }

            MapOutSide outSide = Module<MapModule>.Instance.OutSideSubModule.outside;

            // The map decides the linking strategy: with auto-found roads the two road nodes best
            // aligned with the gate are used, otherwise fixed offsets and side searches are used.
            if (outSide.UseAutoFindRoad)
            {
                GenNodeV2(outSide, gatefur);
            }
            else
            {
                GenNodeV1(outSide, gatefur);
            }
            
            
        }

        /// <summary>
        /// 根据传入的路点和校门信息，规则连接所有相关的路边点，确定动态路点中入口点的位置，设置出入口点的初始位置，生成动态路点，确定入口点与相应路点的朝向，创建连接
        /// </summary>
        private void GenNodeV1(MapOutSide outSide, FurnitureInstance gate)
        {
            var gateWorldPos = gate.worldPos;
            var gateDirection = gate.Furnitureinstance.transform.forward;
            // Cross(forward, up) gives the horizontal tangent; for a gate facing +z it is
            // (-1,0,0).
            var gateTangent = Vector3.Cross(gateDirection, Vector3.up).normalized;

            //生成停车位的位置
            parkNode.transform.position = gateWorldPos - gateDirection * parkOffset;
            Module<VehicleModule>.Instance.AddNode(parkNode);
            
            using var nearestNodesScope = Module<VehicleModule>.Instance.pathNodes.OrderBy(t =>
            {
                var dir = t.transform.position - gateWorldPos;
                
                return Vector2.Angle(new Vector2(gateDirection.x, gateDirection.z), new Vector2(dir.x, dir.z));
            }).ToPoolListScope(out var nearestNodes);
            for (int nodeIndex = 0; nodeIndex < entranceNodes.Length; nodeIndex++)
            {
                var entranceNode = entranceNodes[nodeIndex];

                // Entrance positions come from the map's per-index offsets along the gate's
                // forward direction, so parkingEntranceOffsets needs at least two entries.
                var offset = outSide.parkingEntranceOffsets[nodeIndex];
                entranceNode.transform.position = gateWorldPos + gateDirection * offset;

                Module<VehicleModule>.Instance.AddNode(entranceNode);

                float maxAngle = Module<VehicleModule>.Instance.config.dynamicLinkAngleThreshold;
                
                //向左边连接。排除自己，排除菜单不符合方向的点
                var toLift = Module<VehicleModule>.Instance.pathNodes.Where(node =>
                {
                    if (node == entranceNode) return false;

                    var angle = Vector3.Angle(entranceNode.transform.position - node.transform.position, gateTangent);

                    return angle < maxAngle;
                }).ToArray();

                if (toLift.Length != 0)
                {
                    // Only the closest node in the set is linked; index 0 calls AddLink on the
                    // entrance node and index 1 calls it on the road node, so the two entrances
                    // take opposite roles on this side.
                    var nearestNode = toLift.MinOne(node =>
                        (entranceNode.transform.position - node.transform.position).magnitude);

                    if (nodeIndex == 0)
                    {
                        entranceNode.AddLink(nearestNode);
                    }
                    else
                    {
                        nearestNode.AddLink(entranceNode);
                    }
                }

                //向右边连接。排除自己，排除菜单不符合方向的点
                var toRight = Module<VehicleModule>.Instance.pathNodes.Where(node =>
                {
                    if (node == entranceNode) return false;

                    var angle = Vector3.Angle(entranceNode.transform.position - node.transform.position, gateTangent);

                    return angle > 180 - maxAngle;
                }).ToArray();

                if (toRight.Length != 0)
                {
                    var nearestNode = toRight.MinOne(node =>
                        (entranceNode.transform.position - node.transform.position).magnitude);

                    // The roles flip here: index 1 calls AddLink on itself and index 0 calls it on
                    // the road node.
                    if (nodeIndex == 1)
                    {
                        entranceNode.AddLink(nearestNode);
                    }
                    else
                    {
                        nearestNode.AddLink(entranceNode);
                    }
                }
                // Each entrance is linked to the park node from both ends, whatever the side
                // searches found.
                entranceNode.AddLink(parkNode);
                parkNode.AddLink(entranceNode);
            }
        }
        
        private void GenNodeV2(MapOutSide outSide, FurnitureInstance gate)
        {
            var gateWorldPos = gate.worldPos;
            var gateDirection = gate.Furnitureinstance.transform.forward;
            var gateTangent = Vector3.Cross(gateDirection, Vector3.up).normalized;

            //生成停车位的位置
            parkNode.transform.position = gateWorldPos - gateDirection * parkOffset;
            Module<VehicleModule>.Instance.AddNode(parkNode);
            
            // Road nodes are ranked by the horizontal angle between the gate's forward direction
            // and the direction from the gate to the node, smallest first; the first two become
            // link targets, so at least two path nodes must exist.
            using var nearestNodesScope = Module<VehicleModule>.Instance.pathNodes.OrderBy(t =>
            {
                var dir = t.transform.position - gateWorldPos;
                
                return Vector2.Angle(new Vector2(gateDirection.x, gateDirection.z), new Vector2(dir.x, dir.z));
            }).ToPoolListScope(out var nearestNodes);
            for (int nodeIndex = 0; nodeIndex < entranceNodes.Length; nodeIndex++)
            {
                var entranceNode = entranceNodes[nodeIndex];

                // Each entrance is placed on the gate's forward axis at the same distance as its
                // target road node; a target 6 units from the gate puts the entrance 6 units in
                // front of it.
                var offset = Vector3.Distance(gateWorldPos, nearestNodes[nodeIndex].transform.position);
                entranceNode.transform.position = gateWorldPos + gateDirection * offset;
                
                Module<VehicleModule>.Instance.AddNode(entranceNode);

                var nearestNode = nearestNodes[nodeIndex];
                
                // Moving turns are disabled on both ends of this direct link.
                entranceNode.allowMovingTurn = false;
                nearestNode.allowMovingTurn = false;
                
                // As in GenNodeV1, index 0 calls AddLink on the entrance and index 1 calls it on
                // the road node.
                if (nodeIndex == 0)
                {
                    entranceNode.AddLink(nearestNode);
                }
                else
                {
                    nearestNode.AddLink(entranceNode);
                }
                entranceNode.AddLink(parkNode);
                parkNode.AddLink(entranceNode);
            }
        }

        private void ClearAll()
        {
            Module<VehicleModule>.Instance.RemoveNode(parkNode);
            if (entranceNodes != null)
            {
                foreach (var entranceNode in entranceNodes)
                {
                    Module<VehicleModule>.Instance.RemoveNode(entranceNode);
                }
            }

            parkingSpaces.Clear();
        }


        /// <summary>
        /// 当自己所在的校区进行布置时，刷新与停车场相关的内容
        /// </summary>
        private void OnChangeFurniture(FurnitureInstance furniture)
        {
            var gateId = Module<VehicleModule>.Instance.config.carParkGateFurniture;
            if (furniture.furniture.Id == gateId || furniture.behaviourList.Any(b => b is ParkingSpace))
            {
                Refresh();
            }
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            if (parkNode)
            {
                parkNode.gameObject.DestroySelf();
            }

            if (entranceNodes != null)
            {
                foreach (var node in entranceNodes)
                {
                    if (node)
                    {
                        node.gameObject.DestroySelf();
                    }
                }
            }
        }

        /// <summary>
        /// 用于Walk模块确定车辆是否开始寻找停车位
        /// </summary>
        public bool Park(Vehicle vehicle)
        {
            // The vehicle leaves the path graph before any space is tried.
            vehicle.currentNode = null;
            
            // Spaces are tried in collection order, skipping those whose type differs from the
            // vehicle's; the first successful TryPark wins.
            foreach (var parkingSpace in parkingSpaces)
            {
                if (parkingSpace.type != vehicle.type) continue;
                
                if (parkingSpace.TryPark(vehicle))
                {
                    return true;
                }
            }

            // With no matching free space the vehicle is destroyed here, so callers must not use
            // it after a false result.
            Module<VehicleModule>.Instance.DestroyVehicle(vehicle);
            return false;
        }

        /// <summary>
        /// 判断当前是否有车离停车场很近
        /// </summary>
        private void RefreshVehicleNearGate()
        {
            // A car counts as near when the park node or either entrance node reports a recent
            // vehicle; the combined flag is raised on every enter or exit at any of these nodes.
            bool isCarNear = parkNode.recentVehicle;

            foreach (var entranceNode in entranceNodes)
            {
                isCarNear |= entranceNode.recentVehicle;
            }
            
            onVehicleNearGate?.Invoke(isCarNear);
        }

        /// <summary>
        /// 外部接口，当停车场附近或驶出车辆时会产生事件
        /// </summary>
        public event Action<bool> onVehicleNearGate;
    }
}
