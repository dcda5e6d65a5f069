/*
 * Walks or runs a character to a destination and reports through outArrive or outNotArrive whether
 * it got there. OnStart reads the destination key and classifies the value stored under it in
 * graph memory, or falls back to the static point or a connected character. FindRoad then turns
 * that into a target position and registers it as a quest with MoveModule, passing this behaviour
 * so the module can use its public fields. Each OnUpdate sets the animation, may re-resolve the
 * target on an interval, and calls MoveTick with the current speed. The tick result sets isArrive
 * before End, and OnEnd reads isArrive to pick the port.
 */
using System;
using FrameworkNs;
using FrameworkNs.NavMeshNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;
namespace CharacterBehaviour
{
    [Serializable]
    [XNode.Node.NodeWidthAttribute(300)]
    public class MoveNode : AbstractCharacterBehaviourNode
    {

        public Empty inNode;
        [XNode.Node.Output(connectionType = ConnectionType.Override)]
        public Empty outArrive;
        [XNode.Node.Output(connectionType = ConnectionType.Override)]
        public Empty outNotArrive;

        /// <summary>
        /// Used only when the memory key is missing or holds null; a value in memory wins.
        /// </summary>
        public bool useSataticPoint;
        public Vector3 StaticPosition;
        /// <summary>
        /// Seconds between re-resolving the target while the character is on camera; -1 turns
        /// re-resolving off.
        /// </summary>
        public float reFindTnterval = 5;
        /// <summary>
        /// Multiplies walk or run speed. A connected speedMultply input overrides it and is read on
        /// every update.
        /// </summary>
        public float speedMultply = 1;
        /// <summary>
        /// With the key missing, FindRoad can only go on if a character arrives through the
        /// targetCharacter input; otherwise the move ends not arrived.
        /// </summary>
        public bool findCharacter;
        public bool targetCharacter;
        /// <summary>
        /// The memory key of the destination; a connected DestnationKey input overrides it.
        /// </summary>
        public string DestnationKey;

        public bool isRun;
        public PlayCharacterAnimation WalkAnimation;
        public PlayCharacterAnimation RunAnimation;
        /// <summary>
        /// When set, EndAnimation plays in OnEnd whether or not the character arrived.
        /// </summary>
        public bool playerEndAnimation;
        public PlayCharacterAnimation EndAnimation;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new MoveNodeBehaviour();
        }

        public class MoveNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<MoveNode>
        {
            /// <summary>
            /// These hold values read from the node or its inputs at each start, for use by
            /// FindRoad and OnUpdate.
            /// </summary>
            private string destnationKey;
            private DestinationType destnationType;
            private bool isRun;
            private float speedMultply;
            /// <summary>
            /// 目标点位置，由移动系统设置
            /// </summary>
            public Vector3 targetPos;
            /// <summary>
            /// 是否达到目的地
            /// </summary>
            public bool isArrive;
            /// <summary>
            /// 当前路线顶点
            /// </summary>
            public int currentCorner;
            /// <summary>
            /// 是否需要打印寻路路线
            /// </summary>
            public bool DebugPath;
            /// <summary>
            /// Seconds summed toward reFindTnterval. It only advances while the re-resolve
            /// conditions in OnUpdate hold.
            /// </summary>
            float reFindProgress = 0;
            /// <summary>
            /// The facility being walked to. Only the Facility case sets it, so that the quest can
            /// be tied to the facility's room.
            /// </summary>
            private MapFacility currentFacility;
            private PlayCharacterAnimation walkAnimation;
            private PlayCharacterAnimation runAnimation;
            private PlayCharacterAnimation endAnimation;

            protected override string OnGetState()
            {
                return "正在前往" + CharacterBehaviourGraphBehaviour.Memory.ContainPorperty(destnationKey);
            }
            void FindRoad()
            {
                // Reset on every re-resolve, so the new route starts at its first corner and a
                // facility from the last pass is not reused.
                currentCorner = 0;
                currentFacility = null;
                // Cases that resolve nothing leave the target at negativeInfinity, and that is the
                // value that gets registered.
                targetPos = Vector3.negativeInfinity;
                // Every type except a static point, or a character given by the connected
                // targetCharacter port, needs the key in memory, so a missing key ends the move and
                // reports not arrived.
                if (destnationType != DestinationType.StaticPosition && !(destnationType == DestinationType.Character && this.GetInputValue<CharacterEntity>("targetCharacter", null) != null) && !CharacterBehaviourGraphBehaviour.Memory.ContainPorperty(destnationKey))
                {
                    isArrive = false;
                    End();
                    return;
                }
                switch (destnationType)
                {
                    case DestinationType.GameObject:
                            // The cast relies on OnStart having matched the memory value as
                            // exactly a GameObject.
                            GameObject go = (GameObject)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey);
                            NavTargetBounds navBounds;
                            if (go.TryGetComponent(out navBounds))
                            {
                                targetPos = navBounds.GetRandomPosition();
                            }
                            else
                            {
                                // The int overload of Random.Range excludes its maximum, so x and
                                // z are each offset by -1 or 0.
                                targetPos = go.transform.position+new Vector3(UnityEngine.Random.Range(-1, 1),0, UnityEngine.Random.Range(-1, 1));
                            }
                            break;
                    case DestinationType.Facility:
                        // Facility is chosen only when the key was present at start. This check
                        // covers a key removed before a later re-resolve, which leaves the target
                        // unset.
                        if (CharacterBehaviourGraphBehaviour.Memory.ContainPorperty(destnationKey))
                        {
                            currentFacility = (MapFacility)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey);
                            targetPos = currentFacility.GetFacilityWorldPositionCenter();
                        }
                        break;
                    case DestinationType.Furniture:
                        if (((FurnitureInstance)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey)).Furnitureinstance != null)
                        {
                            targetPos = ((FurnitureInstance)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey)).Furnitureinstance.transform.position;
                        }

                        break;
                    case DestinationType.Slot:
                        {
                            var slot = (InteractiveSlot)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey);
                            if (slot == null)
                            {
                                Log.BLogger?.LogError($"交互槽位丢失, key: {this.destnationKey}");
                                isArrive = false;
                                End();
                                return;
                            }
                            // Walks to the last point of the slot's Lineofpoint list when the list
                            // has any points, otherwise to the slot's own position.
                            if (slot.Lineofpoint.Count > 0)
                            {
                                targetPos = slot.Lineofpoint[slot.Lineofpoint.Count - 1].position;
                            }
                            else
                            {
                                targetPos = slot.transform.position;
                            }
                        }
                        break;
                    
                    case DestinationType.ClassSit:
                        targetPos = ((FurnitureInstance)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey)).Furnitureinstance.transform.position;
                        break;
                    // Ends without registering a quest or setting isArrive.
                    case DestinationType.empty1:
                        End();
                        return;
                    case DestinationType.Point:
                        targetPos = (Vector3)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey);
                        break;
                    case DestinationType.StaticPosition:
                        targetPos = this.GetInputValue("StaticPosition", Node.StaticPosition);
                        break;
                    case DestinationType.Character:
                        // A character on the targetCharacter input takes precedence over the one
                        // stored in memory.
                        if (this.GetInputValue<CharacterEntity>("targetCharacter", null) != null)
                        {
                            targetPos = this.GetInputValue<CharacterEntity>("targetCharacter", null).Position;
                        }
                        else
                        {
                            targetPos = ((CharacterEntity)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey)).Position;
                        }
                        break;
                    case DestinationType.FollowableTarget:
                        targetPos = (((I_FollowableTarget)CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey)).GetPosition());
                        break;
                    default:
                        break;
                }
                //如果是移动到设施里则和设施类绑定，不允许别的设施近场打断
                if (currentFacility != null)
                {
                    // The facility's room is passed as an extra argument only on this path.
                    Module<MoveModule>.Instance.RegisterQuest(CharacterEntity, targetPos, this, destnationType, isRun, currentFacility.Room);
                }
                else
                {
                    Module<MoveModule>.Instance.RegisterQuest(CharacterEntity, targetPos, this, destnationType, isRun);
                }
            }
            protected override void OnStart()
            {
                destnationKey = this.GetInputValue("DestnationKey", Node.DestnationKey);
                destnationType = DestinationType.none;
                // A key that exists but holds null is treated like a missing key. Types are
                // matched by exact GetType, so subclasses of these types fall through; only
                // Vector3 and I_FollowableTarget use is. Because the exact checks run first, an
                // object of one of those exact types is never taken as FollowableTarget.
                if (CharacterBehaviourGraphBehaviour.Memory.ContainPorperty(destnationKey) && CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey) != null)
                {
                    var destObj = CharacterBehaviourGraphBehaviour.Memory.GetPorpertyValue(destnationKey);
                    if (destObj.GetType() == typeof(CharacterEntity))
                    {
                        destnationType = DestinationType.Character;
                    }
                    else if (destObj.GetType() == typeof(FurnitureInstance))
                    {
                        destnationType = DestinationType.Furniture;
                    }
                    else if (destObj.GetType() == typeof(InteractiveSlot))
                    {
                        destnationType = DestinationType.Slot;
                    }
                    else if (destObj is Vector3)
                    {
                        destnationType = DestinationType.Point;
                    }
                    else if (destObj.GetType() == typeof(MapFacility))
                    {
                        destnationType = DestinationType.Facility;
                    }
                    else if (destObj.GetType() == typeof(GameObject))
                    {
                        destnationType = DestinationType.GameObject;
                    }
                    else if (destObj is I_FollowableTarget)
                    {
                        destnationType = DestinationType.FollowableTarget;
                    }
                    else
                    {
                        // With an unrecognised type and the key present, FindRoad reaches its
                        // default case and registers negativeInfinity.
                        destnationType = DestinationType.none;
                    }
                }
                else if (Node.useSataticPoint)
                {
                    destnationType = DestinationType.StaticPosition;
                }
                else if (Node.findCharacter)
                {
                    destnationType = DestinationType.Character;
                }
                FindRoad();
                // Restarting the timer makes the first refresh come a full interval after this
                // start.
                reFindProgress = 0;
                isRun = this.GetInputValue("isRun", Node.isRun);
                walkAnimation = this.GetInputValue("WalkAnimation", Node.WalkAnimation);
                runAnimation = this.GetInputValue("RunAnimation", Node.RunAnimation);
                endAnimation = this.GetInputValue("EndAnimation", Node.EndAnimation);
                // The start animation follows isRun as read from the input on this start.
                if (isRun)
                {
                    runAnimation.Play(CharacterEntity);
                }
                else
                {
                    walkAnimation.Play(CharacterEntity);
                }
            }
            protected override void OnUpdate()
            {
                speedMultply = this.GetInputValue("speedMultply", Node.speedMultply);
                if (isRun)
                {
                    // The animation id is reapplied on every update, not only at start.
                    CharacterEntity.animationID = runAnimation.Animation;
                }
                else
                {
                    CharacterEntity.animationID = walkAnimation.Animation;
                }
                //since 快速时间等级下回避常规更新
                if (CharacterEntity.isInCamera&& Node.reFindTnterval != -1 && Module<TimeModule>.Instance.timeScale < 2)
                {
                    // Example: with an interval of 5 and 0.5 s frames, the target is re-resolved
                    // on the tenth counted update. Off camera, or at timeScale 2 and above, the
                    // count pauses instead of resetting.
                    reFindProgress += DeltaTime;
                    if (reFindProgress >= Node.reFindTnterval)
                    {
                        FindRoad();
                        reFindProgress = 0;
                    }
                }
                // Base speed comes from the character, e.g. walk speed 2 with multiplier 1.5 moves
                // at 3.
                float speed = isRun ? CharacterEntity.GetRunSpeed() : CharacterEntity.GetWalkSpeed();
                speed *= speedMultply;
                // MoveTick is given this behaviour so it can match the quest registered in
                // FindRoad. Any state not listed below keeps the node running for another update.
                MoveQuestState result = Module<MoveModule>.Instance.MoveTick(CharacterEntity, speed, DeltaTime, this);
                switch (result)
                {
                    case MoveQuestState.succeed:
                        isArrive = true;
                        End();
                        break;
                    case MoveQuestState.failed:
                        // Failure first tries to recover the character's position, then ends not
                        // arrived.
                        OnFaildedV2();
                        isArrive = false;
                        End();
                        break;
                    case MoveQuestState.timeout:
                    // Timeout and a missing character end not arrived without any recovery.
                    case MoveQuestState.characterNotFound:
                        isArrive = false;
                        End();
                        break;
                    default:
                        break;
                }
                
            }
            void OnFailded()
            {
                if(Module<MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(CharacterEntity.Position, out var pos))
                {
                    CharacterEntity.SetPosition(pos);
                }

            }
            /// <summary>
            /// Recovery runs only when a navmesh point lies within the given radius of targetPos;
            /// otherwise the character stays where it is. A character with IsAttendance true first
            /// gets the configured stuck behaviour, if its id is nonzero and MoveModule reports the
            /// character stuck. Failing that, it is snapped to a valid navmesh position near
            /// itself, and as a last step moved to gate 0, snapped onto the navmesh when possible.
            /// Other characters are snapped near themselves or sent back through
            /// ReturnToAttendance.
            /// </summary>
            void OnFaildedV2()
            {
                if(Module<MapModule>.Instance.NavMeshSubModule.SamplePosition(targetPos,out var as1, 2.4748738f))
                {
                    if (CharacterEntity.IsAttendance)
                    {
                        if(Module<MoveModule>.Instance.MoveModuleConfig.StuckBehaviorId!=0 && Module<MoveModule>.Instance.IsStuck(CharacterEntity))
                        {
                            CharacterEntity.AddBehaviourById(Module<MoveModule>.Instance.MoveModuleConfig.StuckBehaviorId);
                        }
                        //如果已经非nav区域则回归到navmesh上
                        else if (Module<MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(CharacterEntity.Position, out var as2))
                        {
                            CharacterEntity.SetPosition(as2);
                        }
                        else
                        {
                            //错误出现的最后一种情况
                            Vector3 pos=Module<MapModule>.Instance.MaplandSubModule.GetGatePosition(0);
                            if (Module<MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(pos, out var as3))
                            {
                                CharacterEntity.SetPosition(as3);
                            }
                            else
                            {
                                CharacterEntity.SetPosition(pos);
                            }
                        }
                    }
                    else
                    {
                        if(Module<MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(CharacterEntity.Position,out var pos))
                        {
                            CharacterEntity.SetPosition(pos);
                        }
                        else
                        {
                            CharacterEntity.ReturnToAttendance();
                        }
                    }
                }
            }
            /// <summary>
            /// Resuming repeats the whole start: the key is read and classified again, a new quest
            /// is registered and the move animation restarts.
            /// </summary>
            protected override void OnResume()
            {
                OnStart();
            }
            protected override void OnEnd()
            {
                // The quest is removed on every end, whether the character arrived or not.
                Module<MoveModule>.Instance.RemoveQuest(this);
                if (isArrive)
                {
                    OutPutNodeName = "outArrive";

                }
                else
                {
                    OutPutNodeName = "outNotArrive";
                }

                if (Node.playerEndAnimation)
                {
                    endAnimation.Play(CharacterEntity);
                }
            }
        }
    }
}
