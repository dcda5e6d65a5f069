/*
 * Picks a random walkable position and stores it in graph memory under saveMemoryKey. There are
 * three modes. It can sample a tile of a room taken from memory, find a tile inside a room that
 * lies next to a wall or a corner, or sample around the character or the door of its room within a
 * set range. Each candidate must pass navmesh sampling, and for the sampling modes also a path
 * calculation. OnUpdate reruns OnStart, while retryCount persists between runs until Reset clears
 * it. OnEnd sends the flow to outFind or outNotFind depending on isFind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;
using XNode;
using MapModule = ProjectSchoolNs.WorldNs.MapModule;
using Random = UnityEngine.Random;
using BehaviourNs;

namespace CharacterBehaviour{
    [Node.NodeWidth(300)]
    public class FindRandomPoint : AbstractCharacterBehaviourNode{
        public Empty inNode;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outFind;

        [Node.Output(connectionType = Node.ConnectionType.Override)]
        public Empty outNotFind;

        /// <summary>
        /// Default has the value 0. Only a value exactly equal to Inside or to Outside filters
        /// candidates. Default, or Inside and Outside combined, skips the filter.
        /// </summary>
        [Flags]
        public enum FindMethod{
            Default,
            Inside,
            Outside,
        }

        /// <summary>
        /// 重试次数
        /// </summary>
        public int maxRetryCount = 1;

        public FindMethod findMethod;
        public float range;
        public bool specified;
        public bool allowOtherFloor;
        public string specifiedRoomKey;
        [Tooltip("如果在房间里(非走廊), 就离开房间. 从门开始找")]
        public bool outOfCurrentRoom;
        public bool nextToWall;
        public bool nextToCorner;
        public string saveMemoryKey;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour){
            return new FindRandomPointBehaviour();
        }

        public class FindRandomPointBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindRandomPoint>,
            IResettableNodeBehaviour{
            /// <summary>
            /// One path object is shared by every instance of this behaviour. It is reused for each
            /// CalculatePath call.
            /// </summary>
            static NavMeshPath path = new NavMeshPath();
            private bool isFind;
            /// <summary>
            /// Counts attempts across OnStart and OnUpdate calls. Once it reaches maxRetryCount,
            /// the sampling loops stop running until Reset.
            /// </summary>
            private int retryCount;

            public void Reset(){
                isFind = false;
                retryCount = 0;
            }

            protected override void OnStart(){
                // When the room under specifiedRoomKey is missing, this branch is skipped. The
                // code then falls through to the wall/corner branch or to sampling around the
                // character.
                if (Node.specified && !Node.nextToWall){
                    var memory = GetMemoryValue(Node.specifiedRoomKey, (MapFacility)null);

                    if (memory != null){
                        // An empty room ends as not found. A null Room also ends as not found.
                        if (memory.Room?.Occupy == null || memory.Room.Occupy.Count == 0){
                            End();
                            return;
                        }

                        // Each attempt samples a random occupied tile of the room. The navmesh
                        // point must lie within 5 units of the tile and be reachable by a path.
                        // Unless allowOtherFloor is set, it must also be less than 1 unit in
                        // height from the character.
                        while (retryCount < Node.maxRetryCount){
                            retryCount += 1;
                            var index = CydaLin.Kit.GetRandomRange(0, memory.Room.Occupy.Count);
                            Vector3 p = default;
                            var from = memory.Room.Occupy[index].GridPosToworldPos();
                            if (MapModule.Instance.NavMeshSubModule.SamplePosition(from, out p, 5f) &&
                                (Node.allowOtherFloor || Mathf.Abs(p.y - CharacterEntity.Position.y) < 1f) &&
                                MapModule.Instance.NavMeshSubModule.CalculatePath(CharacterEntity.Position, p, path)){
                                isFind = true;
                                SetMemoryValue(Node.saveMemoryKey, p);
                                break;
                            }
                        }

                        End();
                        return;
                    }
                }

                // Takes the room from memory when specified is set. Otherwise it uses the room at
                // the character's grid position. If the area there is not a Room, nothing is
                // found.
                if (Node.nextToWall || Node.nextToCorner){
                    Room attachedRoom;
                    if (Node.specified){
                        attachedRoom = GetMemoryValue(Node.specifiedRoomKey, (MapFacility)null)?.Room;
                    }
                    else{
                        attachedRoom =
                            MapModule.Instance.GetArea(CharacterEntity.GridPositionInt3) as Room;
                    }

                    if (attachedRoom != null){
                        // Picked tiles are removed from a pooled copy of the room's tiles. Each
                        // tile is tried at most once, in random order, without changing the room's
                        // own list.
                        using var s = CollectionPool.GetCollectionScope<List<Vector3Int>>(out var occupy);
                        occupy.AddRange(attachedRoom.Occupy);
                        while (occupy.Count > 0){
                            var index = UnityEngine.Random.Range(0, occupy.Count);
                            var pos = occupy[index];
                            occupy.RemoveAt(index);
                            if (Node.nextToWall){
                                var block = MapModule.Instance.GetBlock(pos.x, pos.y, pos.z);
                                // Tiles holding main furniture are skipped for the wall search
                                // only.
                                if (block is { haveMainFurniture: true }){
                                    continue;
                                }

                                foreach (var offset in DirToolKit.FourDir){
                                    // A tile qualifies when any neighbour in FourDir belongs to a
                                    // different area. The stored position is moved randomly by up
                                    // to 0.4 on x and z before being turned into a world position.
                                    if (MapModule.Instance.GetArea(pos.x + offset.x, pos.y + offset.y, pos.z + offset.z) != attachedRoom){
                                        isFind = true;
                                        var newP = (Vector3)pos;
                                        var randomDis = UnityEngine.Random.insideUnitCircle;
                                        newP.x += randomDis.x * 0.4f;
                                        newP.z += randomDis.y * 0.4f;
                                        SetMemoryValue(Node.saveMemoryKey, newP.GridPosToworldPos());
                                        End();
                                        return;
                                    }
                                }
                            }
                            else{
                                // last records whether the previous offset in FiveDirLoop led
                                // outside the room. A tile qualifies as soon as two offsets in a
                                // row both lead outside. An offset inside the room clears last.
                                var last = false;
                                foreach (var offset in DirToolKit.FiveDirLoop){
                                    if (MapModule.Instance.GetArea(pos.x + offset.x, pos.y + offset.y, pos.z + offset.z) == attachedRoom){
                                        last = false;
                                        continue;
                                    }

                                    if (last){
                                        isFind = true;
                                        var newP = (Vector3)pos;
                                        var randomDis = UnityEngine.Random.insideUnitCircle;
                                        newP.x += randomDis.x * 0.4f;
                                        newP.z += randomDis.y * 0.4f;
                                        SetMemoryValue(Node.saveMemoryKey, newP.GridPosToworldPos());
                                        End();
                                        return;
                                    }

                                    last = true;
                                }
                            }
                        }
                    }
                }
                else{
                    var range = Node.range;
                    var pos = CharacterEntity.Position;
                    // The value can come from an input port. When the character stands in a room
                    // that is not a building pad, the search centres on the room's first door. A
                    // room without a door ends as not found.
                    if (GetInputValue(nameof(Node.outOfCurrentRoom), Node.outOfCurrentRoom)){
                        var currentRoom =
                            MapModule.Instance.GetArea(CharacterEntity.GridPositionInt3) as Room;
                        if (currentRoom is { isBuildingPad: false }){
                            var door = currentRoom.FurnitureInstances.FirstOrDefault(f => f.furniture.FurnitureType.isDoor);
                            if (door != null){
                                pos = door.worldPos;
                            }
                            else{
                                End();
                                return;
                            }
                        }
                    }

                    // Reseeds UnityEngine.Random's shared state from the current ticks plus the
                    // character's hash. Characters starting in the same tick still get different
                    // draws when their hashes differ.
                    Random.InitState((int)System.DateTime.Now.Ticks + CharacterEntity.GetHashCode());
                    while (retryCount < Node.maxRetryCount){
                        retryCount += 1;

                        // The offset is at most 0.9 × range from the centre. With a range of 10, a
                        // candidate lies within 9 units. Its navmesh path from the centre must
                        // still be shorter than 10.
                        var randomOffset = 0.9f * range * Random.insideUnitCircle;
                        var to = pos + new Vector3(randomOffset.x, 0f, randomOffset.y);
                        var toGrid = to.WorldPosToGridPosToInt3();
                        if (!IsInSchool(toGrid))
                            continue;

                        var method = Node.findMethod;
                        if (method == FindMethod.Inside || method == FindMethod.Outside){
                            var block = MapModule.Instance.GetBlock(toGrid);
                            // For Inside, a candidate is kept only if its block exists and is
                            // inside. For Outside, inside blocks are rejected. A null block counts
                            // as not inside.
                            if (block is { inside: true } != (method == FindMethod.Inside)){
                                continue;
                            }
                        }

                        // The snapped point must be within 1 unit of the centre's height. The path
                        // here starts at the centre, which is the door when outOfCurrentRoom
                        // applies, not at the character.
                        if (MapModule.Instance.NavMeshSubModule.SamplePosition(to, out to, 5f) &&
                            Mathf.Abs(to.y - pos.y) < 1 &&
                            MapModule.Instance.NavMeshSubModule.CalculatePath(pos, to, path) &&
                            //根据导航获取位置的长度小于目标范围的长度
                            path.CalculateLength() < range
                        ){
                            isFind = true;
                            SetMemoryValue(Node.saveMemoryKey, to);
                            break;
                        }
                    }
                }

                End();
            }

            /// <summary>
            /// A grid point counts only if it lies within the map and the mapland sub-module
            /// reports it as held. Both overloads run the same checks.
            /// </summary>
            private static bool IsInSchool(Vector3Int grid){
                if (!MapModule.Instance.CheckPointInMap(grid))
                    return false;
                if (!MapModule.Instance.MaplandSubModule.CheckPointIsHold(grid))
                    return false;

                return true;
            }

            private static bool IsInSchool(int3 grid){
                if (!MapModule.Instance.CheckPointInMap(grid))
                    return false;
                if (!MapModule.Instance.MaplandSubModule.CheckPointIsHold(grid))
                    return false;

                return true;
            }

            /// <summary>
            /// Calling OnStart again repeats the whole search using the retryCount left from
            /// earlier runs.
            /// </summary>
            protected override void OnUpdate(){
                OnStart();
            }

            protected override void OnEnd(){
                if (isFind){
                    OutPutNodeName = "outFind";
                }
                else{
                    OutPutNodeName = "outNotFind";
                }
            }
        }
    }
}
