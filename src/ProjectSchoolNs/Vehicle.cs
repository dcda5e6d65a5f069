/*
 * Moves one vehicle over a graph of path nodes and links, driven by an external Simulate call each
 * tick. With no destination, a passer-by picks a random spawn node as its next target and may be
 * relocated, while other vehicles without a parking space report a navigation failure. With a
 * destination, FindPath runs a cheapest-first search to choose the next link and an optional turn
 * curve. Simulate then rotates toward that link, advances, and steps from node to node until
 * reaching the destination fires onReach. CheckIsBlocked stops the car for nearby cars or
 * characters, and enough repeated blocking grants a period of ignoring blocks.
 */
using System.Collections.Generic;
using FrameworkNs;
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using System;
using System.Linq;

namespace ProjectSchoolNs
{
    public class Vehicle : MonoBehaviour
    {
        /// <summary>
        /// AddPassenger fills this up to the module's busCapacity, and Reach empties it.
        /// </summary>
        [NonSerialized] public readonly List<CharacterEntity> passengers = new List<CharacterEntity>();

        [NonSerialized] public VehicleType type;
        public Collider carCollider;
        public SphereCollider detectCollider;

        VehiclePathNode _currentNode;
        VehiclePathLink currentLink;
        VehicleTurnCurve currentTurn;
        float waitTime;

        [NonSerialized] public ProjectSchoolNs.WorldNs.IParkingSpace parkingSpace;

        public event Action<VehiclePathNode> onReach;
        public event Action onNavigateFail;

        /// <summary>
        /// Assigning through this property calls OnExit on the old node and OnEnter on the new one.
        /// Simulate writes the backing field directly when advancing along links, so those steps do
        /// not fire these callbacks.
        /// </summary>
        public VehiclePathNode currentNode
        {
            get => _currentNode;
            set
            {
                if (_currentNode) _currentNode.OnExit(this);
                _currentNode = value;
                if (value) value.OnEnter(this);
            }
        }

        public VehiclePathNode destNode { get; private set; }

        /// <summary>
        /// The car this vehicle last stopped for. It is cleared at the start of each moving tick,
        /// and other cars read it to let a mutually blocked pair pass.
        /// </summary>
        public Vehicle blockedBy { get; private set; }
        
        [NonSerialized] public bool isVisible;

        bool inited;
        /// <summary>
        /// Seconds of accumulated blocking; at 5 it switches on forced passing.
        /// </summary>
        float blockTime;

        public void Simulate(float dt)
        {
            if (!destNode)
            {
                if (type == VehicleType.Passerby)
                {
                    // Passers-by never stay idle: whenever their destination is cleared they pick
                    // a fresh random spawn node and start moving on the next tick.
                    destNode = VehicleModule.Instance.teacherSpawnNodes.Random();
                    // After the first pass, a passer-by standing on a spawn node is moved to the
                    // first spawn node that is more than 20 units from both the new destination
                    // and the car. If no node qualifies, FirstOrDefault yields null and
                    // SetCurrentNode ignores it.
                    if (inited)
                    {
                        if (_currentNode.usage.HasFlag(VehiclePathNodeUsage.TeacherSpawn) ||
                            _currentNode.usage.HasFlag(VehiclePathNodeUsage.BusSpawn))
                        {
                            SetCurrentNode(VehicleModule.Instance.teacherSpawnNodes
                                .FirstOrDefault(n => (n.transform.position - destNode.transform.position).magnitude > 20f
                                                     && (n.transform.position - transform.position).magnitude > 20f));
                        }
                    }

                    inited = true;
                }
                else if (parkingSpace == null)
                {
                    onNavigateFail?.Invoke();
                    onNavigateFail = null;
                    onReach = null;
                }

                return;
            }

            // CheckIsBlocked sets waitTime, which freezes the whole simulation of this car for
            // that many seconds.
            if (waitTime > 0)
            {
                waitTime -= dt;
                return;
            }

            blockedBy = null;

            if (!_currentNode) return;

            // The car is already standing on the destination, so the destination is cleared
            // without calling Reach and onReach does not fire.
            if (destNode == _currentNode)
            {
                destNode = null;
                return;
            }

            // 没找到路径的话再找一次
            if (currentLink == null)
            {
                FindPath();
                if (currentLink == null)
                {
                    // The destination is unreachable: it is dropped and failure fires once, and
                    // the next tick takes the no-destination branch.
                    destNode = null;
                    onNavigateFail?.Invoke();
                    onNavigateFail = null;
                    onReach = null;
                    return;
                }
            }

            var m = VehicleModule.Instance.config;

            // Only yaw is compared. deltaAngle is the car's heading minus the link's heading,
            // wrapped to the range -180 to 180, and within one degree the heading snaps to the
            // link.
            var expectedAngle = Quaternion.LookRotation(currentLink.direction.normalized, Vector3.up).eulerAngles.y;
            var euler = transform.eulerAngles;
            var deltaAngle = Mathf.DeltaAngle(expectedAngle, euler.y);
            if (Mathf.Abs(deltaAngle) > 1f)
            {
                // 无转向模型
                if (currentTurn?.to == currentLink.targetNode)
                {
                    if (CheckIsBlocked()) return;
                    // 进入转弯半径时的转向逻辑
                    var wAngle = 360f / 2 / Mathf.PI / currentTurn.radius * m.turnLinearSpeed;
                    var nextY = Mathf.MoveTowardsAngle(euler.y, expectedAngle, wAngle * dt);
                    // The pivot lies one radius to the side given by the sign of deltaAngle, and
                    // RotateAround swings position and heading together along the arc.
                    var center = transform.position - deltaAngle.Sign() * currentTurn.radius * transform.right; // 圆心
                    transform.RotateAround(center, Vector3.up, nextY - euler.y);
                    return; // 无转向模型的话，要进入转弯半径才转弯
                }

                // 有转向模型
                var sV = _currentNode.UseCustomTurnAngleSpeed ? _currentNode.TurnAngleSpeed : m.turnAngleSpeed;
                var nextAngle = Mathf.MoveTowardsAngle(euler.y, expectedAngle, sV * dt);
                euler.y = nextAngle;
                transform.eulerAngles = euler;

                if (!_currentNode.allowMovingTurn) return;
            }
            else // 转向到达后的朝向
            {
                euler.y = expectedAngle;
                transform.eulerAngles = euler;
            }

            // Once the heading matches on the turn's outgoing link, the turn is complete and is
            // dropped.
            if (currentTurn?.to == currentLink.targetNode) currentTurn = null; // 离开弯曲点了，可以丢弃
            var speed = m.linearSpeed * dt;
            var delta = currentLink.targetPos - transform.position;
            var mag = delta.magnitude;

            // While approaching the corner node of a turn, the car switches to the next link once
            // it is within one turn radius. The arc branch above then curves it, instead of the
            // car driving to the node point.
            if (currentTurn?.from == _currentNode)
            {
                var turnRadius = currentTurn.radius;
                if (mag < turnRadius)
                {
                    _currentNode = currentLink.targetNode;
                    currentLink = _currentNode.linkDict[currentTurn.to];
                    return;
                }
            }
            else
            {
                // A target whose vertical offset exceeds 2 units stops forward movement unless the
                // node allows moving turns.
                if (delta.ProjectTo(Vector3.up).magnitude > 2f)
                {
                    if (!_currentNode.allowMovingTurn) return;
                }

                // Arrival means the car is within one step of the target or has passed it, with
                // delta pointing against the link. The link is cleared so FindPath runs again from
                // the new node, and Reach fires only when that node is the destination.
                if (mag < speed || Vector3.Dot(delta, currentLink.direction) < 0f) // 冲过目标点了
                {
                    _currentNode = currentLink.targetNode;
                    currentLink = null;
                    if (_currentNode == destNode) Reach();

                    return;
                }
            }

            // Forced passing lasts 10 seconds, then blocking checks resume.
            if (isforcePass)
            {
                forcePassTime += dt;
                if (forcePassTime>=10f)
                {
                    forcePassTime = 0;
                    isforcePass = false;
                }
            }
            //躲避行人
            if (!isforcePass&&CheckIsBlocked())
            {
                // Each blocked tick adds dt plus the waitTime just set, and the following wait
                // ticks return early without adding. For example, with a waitTime of 1 and a dt of
                // 0.02, five blocking episodes reach 5.1 and enable forced passing.
                blockTime += dt + waitTime;

                if (blockTime>=5f)
                {
                    isforcePass = true;
                    blockTime = 0;
                }
                return;
            }

            transform.position += speed * delta.normalized;
        }

        float forcePassTime;
        bool isforcePass;

        /// <summary>
        /// Shared by every vehicle; OverlapSphereNonAlloc stores at most 16 hits, so further
        /// colliders in the sphere go unseen.
        /// </summary>
        static readonly Collider[] colliderBuffer = new Collider[16];

        bool CheckIsBlocked()//是否阻挡
        {
            // Also refreshes isVisible; a car that is not visible is never considered blocked.
            isVisible = Module<CharacterModule>.Instance.CharacterDrawSubModule.IsVisable(gameObject);
                
            var config = VehicleModule.Instance.config;
            if (!isVisible) return false;
            // The detect radius is scaled by the collider's world scale on x only.
            var radius = detectCollider.radius * detectCollider.transform.lossyScale.x;
            var origin = detectCollider.transform.position;
            var count = Physics.OverlapSphereNonAlloc(origin, radius, colliderBuffer, VehicleModule.vehicleLayerMask);
            for (var i = 0; i < count; i++)
            {
                var collider = colliderBuffer[i];
                if (collider == carCollider) continue;
                if (VehicleModule.Instance.colliderDict.TryGetValue(collider, out var otherCar))
                {
                    if (otherCar.blockedBy == this) continue; // 循环禁止的话则强制放行
                    blockedBy = otherCar;
                    waitTime = config.waitTime;
                    return true;
                }
            }

            // Non-passer-by vehicles skip the pedestrian check only on the final link into their
            // destination.
            if (type == VehicleType.Passerby || currentLink.targetNode != destNode) // 教师车不检查路人
            {
                using var list = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<Zennerix.CharacterSystem.CharacterEntity>>();
                
                // The nearby query is sized by the unscaled radius, while each character is then
                // tested by horizontal distance against the scaled radius. The pooled list is
                // returned when the using scope ends.
                Module<CharacterModule>.Instance.GetNearbyCharacter(origin, Vector3.one * detectCollider.radius, list.Collection);
                foreach (var entity in list.Collection)
                {
                    var c = entity;
                    if ((c.Position - origin).SetY(0).magnitude < radius)
                    {
                        waitTime = config.waitTime;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fires onReach once and clears both callbacks so neither fires again. It also clears the
        /// destination and empties the passengers; at a teacher parking node it disables the car
        /// collider, so other cars' overlap tests no longer hit it.
        /// </summary>
        void Reach()
        {
            if (!destNode) return;

            if (destNode.usage.HasFlag(VehiclePathNodeUsage.TeacherPark))
            {
                carCollider.enabled = false;
            }

            onReach?.Invoke(destNode);
            onReach = null;
            onNavigateFail = null;
            destNode = null;
            passengers.Clear();
        }

        /// <summary>
        /// Goes through the property so OnEnter fires, snaps to the node, and faces the direction
        /// of the first link in the node's dictionary.
        /// </summary>
        public void SetCurrentNode(VehiclePathNode node)
        {
            if (!node) return;
            currentNode = node;
            transform.position = node.transform.position;
            if (node.linkDict.Count > 0)
            {
                transform.rotation = Quaternion.LookRotation(node.linkDict.Values.First().direction, Vector3.up);
            }
        }

        /// <summary>
        /// Clearing the link forces FindPath to run on the next Simulate.
        /// </summary>
        public void SetDestination(VehiclePathNode node)
        {
            destNode = node;
            currentLink = null;
        }

        /// <summary>
        /// Unregisters from the module's lists so destroyed cars drop out of lookups and the bus
        /// slot.
        /// </summary>
        void OnDestroy()
        {
            VehicleModule.Instance?.RemoveVehicle(this);
        }

        public bool AddPassenger(CharacterEntity character)
        {
            if (passengers.Count >= VehicleModule.Instance.busCapacity) return false;
            passengers.Add(character);
            return true;
        }

        /// <summary>
        /// Search tables shared by all vehicles; FindPath clears them at the start of every search.
        /// </summary>
        static readonly Dictionary<VehiclePathNode, VehiclePathNode> cameFrom = new Dictionary<VehiclePathNode, VehiclePathNode>(); // nodeChildToSource
        static readonly Dictionary<VehiclePathNode, float> gScore = new Dictionary<VehiclePathNode, float>();
        static readonly List<VehiclePathNode> openSet = new List<VehiclePathNode>();
        static readonly List<VehiclePathNode> closedSet = new List<VehiclePathNode>();

        /// <summary>
        /// Uniform-cost search without a heuristic: it repeatedly expands the open node with the
        /// lowest gScore. When destNode is picked, the cameFrom chain is walked back to the current
        /// node, and only the first link and a turn curve at the next node are kept. If the open
        /// set empties first, currentLink stays null.
        /// </summary>
        void FindPath()
        {
            currentTurn = null;
            cameFrom.Clear();
            gScore.Clear();
            openSet.Clear();
            closedSet.Clear();

            openSet.Add(currentNode);
            gScore[currentNode] = 0f;

            while (openSet.Count > 0)
            {
                VehiclePathNode current = openSet[0];
                // A linear scan for the minimum, so each pick costs time proportional to the open
                // set's size.
                for (int i = 1; i < openSet.Count; i++)
                {
                    if (gScore[openSet[i]] < gScore[current])
                    {
                        current = openSet[i];
                    }
                }

                if (current == destNode)
                {
                    var path = new List<VehiclePathNode>();

                    var n = destNode;
                    while (n != currentNode)
                    {
                        path.Add(n);
                        n = cameFrom[n];
                    }

                    path.Reverse();

                    if (path.Count > 0)
                    {
                        var next = path[0];
                        currentLink = currentNode.linkDict.TryGet(next);
                        if (path.Count > 1)
                            currentTurn = next.turnCurves.FirstOrDefault(x => x.to == path[1] && x.from);
                    }

                    return;
                }

                openSet.Remove(current);
                closedSet.Add(current);

                foreach (var link in current.linkDict.Values)
                {
                    var neighbour = link.targetNode;
                    // Passers-by never route through dynamic nodes.
                    if (neighbour.isDynamic && type == VehicleType.Passerby) continue;
                    if (closedSet.Contains(neighbour))  continue;
                    // Each hop costs its distance plus 1, so among equal distances fewer hops win;
                    // for example, g 4 plus a link of 10 gives 15.
                    float tentativeGScore = gScore[current] + link.distance + 1;
                    if (!openSet.Contains(neighbour))
                    {
                        openSet.Add(neighbour);
                    }
                    else if (tentativeGScore >= gScore[neighbour])
                    {
                        continue;
                    }

                    cameFrom[neighbour] = current;
                    gScore[neighbour] = tentativeGScore;
                }
            }
        }
    }
}
