/*
 * Keeps one pooled PathInfo per owner object, built once by GeneratePath through the navmesh
 * submodule. MoveTick, which callers drive each frame, advances the mover along that path's
 * corners and removes and recycles the request on every end state. RegisterQuest stores a path
 * even when it is unreachable, and MoveTick then reports failed; TryRegisterQuest recycles such a
 * path at once and returns false. Separately, IsStuck marks characters stuck behind a closed
 * facility's connection condition or with no path to gate 0, keeping stuckCharacters and each
 * character's IsStuck flag in step. OnUpdate rechecks one listed character per frame in turn.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using Cinemachine.Utility;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 角色移动、路径查找等的统一管理。
    /// </summary>
    public class MoveModule : Module<MoveModule>, IUpdatable
    {
        public float refreshTime;
        public float maxTolerateTime;

        public PlayCharacterAnimation walkAnimation;
        public PlayCharacterAnimation runAnimation;
        public PlayCharacterAnimation idleAnimation;

        /// <summary>
        /// Keyed by the owner object, not by the mover, so registering again with the same owner
        /// replaces the entry.
        /// </summary>
        public Dictionary<object, PathInfo> activeMovingRequests = new Dictionary<object, PathInfo>();

        public readonly List<StackCharacterInfo> stuckCharacters = new List<StackCharacterInfo>();
        /// <summary>
        /// Round-robin cursor into stuckCharacters, advanced once per OnUpdate.
        /// </summary>
        private int checkStuckIndex = 0;
        public event Action onUpdateStuck;
        /// <summary>
        /// Static, so it is shared by every instance. PathInfo resets itself in OnTake whenever it
        /// is taken from the pool.
        /// </summary>
        private static ObjectPool<PathInfo> infoPool = new ObjectPool<PathInfo>(() => new PathInfo());
        public MoveModuleConfig MoveModuleConfig;
        #region
        protected override void OnLoad()
        {
            base.OnLoad();
            MoveModuleConfig = GetConfig<MoveModuleConfig>();
            refreshTime = MoveModuleConfig.refreshTime;
            maxTolerateTime = MoveModuleConfig.maxTolerateTime;
            walkAnimation = MoveModuleConfig.walkAnimation;
            runAnimation = MoveModuleConfig.runAnimation;
            idleAnimation = MoveModuleConfig.idleAnimation;
        }

        protected override void OnUnload()
        {
            activeMovingRequests.Clear();
            base.OnUnload();
        }
        #endregion

        #region actions

        /// <summary>
        /// 查找一条到目标点的路径。它是非阻断的，你需要在接下来不定的某个时间点获取查找结果。这很适合作为队列式人物移动。
        /// 这个决定了让某角色前往某地。
        /// </summary>
        /// <param name="characterEntity">i_Mover对象</param>
        /// <param name="targetPos">目标Position</param>
        /// <param name="owner">移动请求的持有者</param>
        /// <param name="destinationType">终点类型</param>
        /// <param name="isRun"></param>
        /// <param name="targetRoom">设施目标区域</param>
        /// <param name="targetRot">设置最终角度，到达后角色将自动朝向的角度</param>
        /// <param name="findPathStrategyMask">寻路策略</param>
        public void RegisterQuest(
            I_Mover characterEntity,
            Vector3 targetPos,
            object owner,
            CharacterBehaviour.DestinationType destinationType,
            bool isRun = true,
            Room targetRoom = null,
            float targetRot = -1,
                WorldNs.FindPathStrategyMask findPathStrategyMask = WorldNs.FindPathStrategyMask.Normal)
        {
            // The pooled PathInfo is stored even if IsReachable is false, and the first MoveTick
            // then returns failed.
            var pathInfo = GeneratePath(characterEntity.Position, targetPos, characterEntity.NavmeshAreaMask, findPathStrategyMask);
            pathInfo.destinationType = destinationType;
            pathInfo.targetRoom = targetRoom;
            pathInfo.targetRot = targetRot;
            activeMovingRequests[owner] = pathInfo;
        }

        /// <summary>
        /// 查找一条到目标点的路径。它是非阻断的，你需要在接下来不定的某个时间点获取查找结果。这很适合作为队列式人物移动。
        /// </summary>
        /// <param name="characterEntity">i_Mover对象</param>
        /// <param name="targetPos">目标Position</param>
        /// <param name="owner">移动请求的持有者</param>
        /// <param name="destinationType">终点类型</param>
        /// <param name="targetRoom">设施目标区域</param>
        /// <param name="targetRot">设置最终角度，到达后角色将自动朝向的角度</param>
        /// <param name="findPathStrategyMask">寻路策略</param>
        public bool TryRegisterQuest(
            I_Mover characterEntity,
            Vector3 targetPos,
            object owner,
            CharacterBehaviour.DestinationType destinationType,
            Room targetRoom = null,
            float targetRot = -1,WorldNs.FindPathStrategyMask findPathStrategyMask = WorldNs.FindPathStrategyMask.Normal)
        {
            var pathInfo = GeneratePath(characterEntity.Position, targetPos, characterEntity.NavmeshAreaMask,findPathStrategyMask);
            if (!pathInfo.IsReachable)
            {
                // An unreachable path is returned to the pool straight away and is never stored.
                infoPool.Recycle(pathInfo);
                return false;
            }

            pathInfo.destinationType = destinationType;
            pathInfo.targetRoom = targetRoom;
            pathInfo.targetRot = targetRot;
            activeMovingRequests[owner] = pathInfo;
            return true;
        }

        /// <summary>
        /// 将某角色移出移动队列。
        /// </summary>
        /// <param name="owner"></param>
        public void RemoveQuest(object owner)
        {
            // Does nothing when the owner has no request. Otherwise the PathInfo goes back to the
            // pool and must not be used afterwards.
            if (!activeMovingRequests.Remove(owner, out var path)) return;
            infoPool.Recycle(path);
        }

        /// <summary>
        /// 让某角色移动一个deltaTime的距离。
        /// 这个决定了角色如何前往某地。
        /// 
        /// 如果你用的是动画片段确定行走距离，那么修改speed不会得到对应你期望的效果。
        /// </summary>
        /// <param name="characterEntity"></param>
        /// <param name="speed"></param>
        /// <param name="deltaTime"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public MoveQuestState MoveTick(I_Mover characterEntity, float speed, float deltaTime, object owner)
        {
            // An unknown owner gives characterNotFound. The RemoveQuest call here has nothing to
            // remove.
            if (!activeMovingRequests.ContainsKey(owner))
            {
                RemoveQuest(owner);
                return MoveQuestState.characterNotFound;
            }

            var path = activeMovingRequests[owner];
            // A negative-infinity x in the target is treated as a failed request, like an
            // unreachable path.
            if (float.IsNegativeInfinity(path.targetPos.x))
            {
                RemoveQuest(owner);
                return MoveQuestState.failed;
            }

            if (!path.IsReachable)
            {
                RemoveQuest(owner);
                return MoveQuestState.failed;
            }

            // Below a height of -2 the speed is multiplied tenfold for this tick only.
            if (characterEntity.Position.y < -2)
            {
                speed *= 10f;
            }

            // Once the final corner has been reached, ticks only turn the mover, by 80 × deltaTime
            // × speed degrees. With dt 0.02 and speed 2, that is 3.2 degrees per tick, and the
            // request succeeds once it is within 5 degrees.
            if (path.positionIsRight && path.targetRot >= 0)
            {
                characterEntity.SetRotation(Mathf.MoveTowardsAngle(characterEntity.RotationY, path.targetRot, 80f * deltaTime * speed));
                // This is the shortest-arc difference, so 359 against 0 counts as 1 degree apart.
                if (Mathf.Abs(Mathf.DeltaAngle(characterEntity.RotationY, path.targetRot)) >= 5f)
                    return MoveQuestState.rotating;

                RemoveQuest(owner);
                return MoveQuestState.succeed;
            }

            // Steps at most deltaTime × speed toward the current corner. delta is then measured
            // from the new position.
            characterEntity.SetPosition(Vector3.MoveTowards(characterEntity.Position, path.pathPoint[path.nextCorner],
                deltaTime * speed));
            var delta = path.pathPoint[path.nextCorner] - characterEntity.Position;

            // Facing is skipped when the mover is almost on the corner, because LookRotation needs
            // a non-zero direction. The blend factor is deltaTime × speed × 2, for example 0.02 ×
            // 2 × 2 = 0.08.
            if (delta.magnitude > 1e-5f)
            {
                var current = Quaternion.Euler(0, characterEntity.RotationY, 0);
                var target = Quaternion.LookRotation(delta, Vector3.up);

                var interpolation = Quaternion.Lerp(current, target, deltaTime * speed * 2);
                characterEntity.SetRotation(interpolation.eulerAngles.y);
            }

            // A Facility destination succeeds as soon as the mover's grid area equals targetRoom,
            // even if corners remain.
            if (path.destinationType == CharacterBehaviour.DestinationType.Facility)
            {
                var world_room = MapModule.Instance.GetArea(characterEntity.Position.WorldPosToGridPosToInt3());
                if (world_room != null)
                    if (path.targetRoom != null && world_room == path.targetRoom)
                    {
                        RemoveQuest(owner);
                        return MoveQuestState.succeed;
                    }
            }

            // Within 0.25 of a corner the next corner is taken. At the last corner positionIsRight
            // is set, and the tick either succeeds or keeps rotating through the branch above.
            if (delta.magnitude < 0.25f)
            {
                if (path.nextCorner == path.pathPoint.Count - 1)
                {
                    path.positionIsRight = true;
                    if (path.targetRot >= 0)
                    {
                        if (Mathf.Abs(Mathf.DeltaAngle(characterEntity.RotationY, path.targetRot)) >= 5f)
                            return MoveQuestState.rotating;
                    }

                    RemoveQuest(owner);
                    return MoveQuestState.succeed;
                }

                path.nextCorner++;
            }

            // Rotating ticks return before this line, so only moving ticks add to lifeTime. A
            // maxTolerateTime of zero or less turns the timeout off.
            path.lifeTime += deltaTime;
            if (maxTolerateTime > 0 && path.lifeTime >= maxTolerateTime)
            {
                RemoveQuest(owner);
                return MoveQuestState.timeout;
            }

            return MoveQuestState.moving;
        }
        #endregion

        #region 角色卡住检测
        /// <summary>
        /// Cats always return false without touching the list or the flag. Only characters that are
        /// out and visible are checked, and the facility test and the world test are used one or
        /// the other. The list changes only when the result differs from CharacterInfo.IsStuck, so
        /// a character appears in it at most once, and a new entry starts with StackTime 0.
        /// </summary>
        public bool IsStuck(CharacterEntity character)
        {
            var profession = character.Job;

            if (profession?.JobType == CharacterJobType.cat)
            {
                return false;
            }

            var shouldBeDetected = character.IsGoOut && character.IsVisible;
            var isInFacility = false;
            var isStuckByFacility = false;
            var isStuckByWorld = false;
            if (shouldBeDetected)
            {
                isInFacility =
                    IsInFacility(character.Position); //需要检测人物是否还在设施内部 如果已经出门则无需再做设施相关检测
                if (isInFacility)
                {
                    isStuckByFacility = IsStuckByFacility(character.Position);
                }
                else
                {
                    isStuckByWorld = IsStuckByWorld(character.Position);
                }
            }

            var isStucked = shouldBeDetected && (isStuckByFacility || isStuckByWorld);
            if (isStucked != character.CharacterInfo.IsStuck)
            {
                character.CharacterInfo.IsStuck = isStucked;
                if (isStucked)
                {
                    stuckCharacters.Add(new StackCharacterInfo()
                    {
                        CharacterEntity = character,
                        IsStackByFacility = isStuckByFacility,
                        IsStackByWorld = isStuckByWorld,
                        StackTime = 0
                    });
                }
                else
                {
                    stuckCharacters.RemoveAll(t => t.CharacterEntity == character);
                }
            }

            return isStucked;
        }

        /// <summary>
        /// True when the grid area under the position is a Room that has a facility.
        /// </summary>
        private bool IsInFacility(Vector3 position)
        {
            var currentPos = position.WorldPosToGridPosToInt3();
            var r = MapModule.Instance.GetArea(currentPos) as Room;
            return r != null && r.facility != null;
        }

        /// <summary>
        /// An open facility, or a room with no facility, is never stuck. For a closed one, the
        /// first ConnectedNeeded condition decides: it is stuck when that condition is not true.
        /// </summary>
        private bool IsStuckByFacility(Vector3 position)
        {
            var currentPos = position.WorldPosToGridPosToInt3();
            var r = MapModule.Instance.GetArea(currentPos) as Room;
            if (r != null)
            {
                var facility = r.facility;
                if (facility != null && !facility.IsOpen)
                {
                    foreach (var x in r.facility.OperatingConditionsInstance)
                    {
                        if (x is not null)
                        {
                            if (x is ConnectedNeeded x2)
                            {
                                return !x2.IsTrue;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Counts as stuck when the navmesh finds no path from the position to gate 0.
        /// </summary>
        private bool IsStuckByWorld(Vector3 position)
        {
            var currentPos = position;
            var endPos = MapModule.Instance.MaplandSubModule.GetGatePosition(0);
            return !MapModule.Instance.NavMeshSubModule.FindPath(currentPos, endPos);
        }

        #endregion
        
        #region Pooling
        public void Recycle(PathInfo pathInfo) => infoPool.Recycle(pathInfo);
        public class PathInfo : IPoolObject
        {
            public PathInfo()
            {
                // 128 slots are preallocated once and kept through every reuse from the pool.
                pathPoint = new List<Vector3>(128);
            }

            public readonly List<Vector3> pathPoint;

            public Vector3 targetPos;
            public int nextCorner;
            public float lifeTime;
            public CharacterBehaviour.DestinationType destinationType;
            public bool IsReachable;

            /// <summary>
            /// 仅仅作为进出房间用的，如果 destinationType 是 building，则不使用此属性。
            /// </summary>
            public Room targetRoom;

            /// <summary>
            /// Set by MoveTick when the last corner is reached; from then on only rotation is
            /// applied.
            /// </summary>
            public bool positionIsRight;

            /// <summary>
            /// 等于-1时，务必设定图片朝向正确。
            /// </summary>
            public float targetRot = -1;

            /// <summary>
            /// Resets every field so a reused object starts empty. OnRecycle does nothing, so old
            /// data stays until the next take.
            /// </summary>
            void IPoolObject.OnTake()
            {
                pathPoint.Clear();
                targetRot = -1;
                nextCorner = 0;
                lifeTime = 0;
                targetPos = Vector3.zero;
                destinationType = CharacterBehaviour.DestinationType.none;
                targetRoom = null;
                positionIsRight = false;
                IsReachable = false;
            }

            void IPoolObject.OnRecycle()
            {
            }

            /// <summary>
            /// Adds segment lengths but caps the total at maxDistance, and also returns maxDistance
            /// for an unreachable or empty path. For points (0,0,0), (3,0,0), (3,4,0), a max of 10
            /// gives 7, while a max of 5 returns 5 after the second segment. A single point gives
            /// 0.
            /// </summary>
            public float CalculateLength(float maxDistance)
            {
                if (!IsReachable) return maxDistance;

                int count = pathPoint.Count;
                if (count == 0) return maxDistance;
                float length = 0;
                for (int x = 0; x < count - 1; x++)
                {
                    length += Vector3.Distance(pathPoint[x], pathPoint[x + 1]);
                    if (length >= maxDistance) return maxDistance;
                }

                return length;
            }
        }
        
        /// <summary>
        /// Always returns a pooled PathInfo that the caller now owns. A NaN start, or a failed
        /// FindPath, leaves IsReachable false; on success FindPath fills pathPoint.
        /// </summary>
        public PathInfo GeneratePath(Vector3 currentPos, Vector3 targetPos, int areaMask,
            WorldNs.FindPathStrategyMask findPathStrategyMask)
        {
            var pathInfo = infoPool.TakeOne();
            pathInfo.targetPos = targetPos;
            pathInfo.IsReachable = false;
            if (currentPos.IsNaN()) return pathInfo;
            if (!MapModule.Instance.NavMeshSubModule.FindPath(currentPos, targetPos, pathInfo.pathPoint, 2f, areaMask, findPathStrategyMask))
            {
                return pathInfo;
            }

            pathInfo.IsReachable = true;
            return pathInfo;
        }
        #endregion
        
        /// <summary>
        /// The cursor moves before it is used, so with three entries it goes 0, 1, 2, 0, and a
        /// single entry stays at 0. After RemoveAt the entry that slides into that slot is skipped
        /// on the next pass. IsStuck can also remove the entry itself. onUpdateStuck fires on every
        /// update, even when the list is empty.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (stuckCharacters.Count != 0)
            {
                checkStuckIndex++;
                checkStuckIndex %= stuckCharacters.Count;
                var target = stuckCharacters[checkStuckIndex];
                var targetEntity = target.CharacterEntity;
                if (targetEntity.isDestroy || !targetEntity.IsAttendance)
                {
                    targetEntity.CharacterInfo.IsStuck = false;
                    stuckCharacters.RemoveAt(checkStuckIndex);
                }
                else
                    IsStuck(targetEntity);
            }

            onUpdateStuck?.Invoke();
        }
    }

    #region


    /// <summary>
    /// One entry per stuck character, recording which test flagged it.
    /// </summary>
    public class StackCharacterInfo
    {
        public CharacterEntity CharacterEntity;
        public bool IsStackByFacility;
        public bool IsStackByWorld;
        public float StackTime;
    }

    /// <summary>
    /// Asset whose values MoveModule copies in OnLoad.
    /// </summary>
    [UnityEngine.CreateAssetMenu(fileName = "MoveModuleConfig", menuName = "DataTable/System/MoveModuleConfig")]
    public class MoveModuleConfig : ScriptableObject, IConfig
    {
        public float refreshTime;
        public float maxTolerateTime;

        public PlayCharacterAnimation walkAnimation;
        public PlayCharacterAnimation runAnimation;
        public PlayCharacterAnimation idleAnimation;
        [ProjectSchoolNs.CharacterNs.CharacterBehaviourSelecter]
        public long StuckBehaviorId;
    }

    #endregion
}
