/*
 * Moves a character to a destination taken from graph memory or from node inputs, then continues
 * through outArrive or outNotArrive. On start, the behaviour reads the destination key, works out
 * the kind of destination from the runtime type of the memory value, resolves a world position and
 * registers a move quest with MoveModule. Each update advances the character's animation
 * controller, re-resolves the path when the animation state changes or on a timer, then asks
 * MoveModule.MoveTick to move one step and reacts to its result. A failed path to a facility
 * retries at the facility's door, and other failures try to put the character back on the navmesh.
 * OnEnd removes the quest, chooses the exit port and plays the idle animation.
 */
using WorldNs = ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using System;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [CharacterBehaviourNodes.Node(id = 401, path = "角色行为/角色移动/角色移动行为V2", description = "角色移动到指定目的地,找不到返回端口不在减一行为")]
    [Node.NodeWidth(300)]
    public class MoveNodeV2 : AbstractCharacterBehaviourNode
    {
        // 输入输出端口
        public Empty inNode;

        /// <summary>
        /// Chosen by OnEnd when isArrive is true, and only a succeed result from MoveTick sets
        /// that.
        /// </summary>
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty outArrive;
        [Output(ShowBackingValue.Never, connectionType: ConnectionType.Override)]
        public Empty outNotArrive;//处理的是找不到路径的异常

        /// <summary>
        /// Checked only when memory holds no value for the destination key; it then wins over
        /// findCharacter and makes the destination the StaticPosition input.
        /// </summary>
        [InputReflectionValue(ExcludeFormReflection = true)]
        public bool useSataticPoint;
        [InputReflectionValue(ExcludeFormReflection = true)]
        public Vector3 StaticPosition;
        /// <summary>
        /// Consulted only when memory has no value for the key and useSataticPoint is false; it
        /// selects the Character destination kind.
        /// </summary>
        [InputReflectionValue(ExcludeFormReflection = true)]
        public bool findCharacter;
        /// <summary>
        /// FindRoad reads the port of this name as a CharacterEntity. When one is supplied, it is
        /// used before any memory value and lets a Character destination skip the memory-key check.
        /// </summary>
        [InputReflectionValue(ExcludeFormReflection = true)]
        public bool targetCharacter;

        /// <summary>
        /// Fallback for the DestnationKey input; OnStart copies the resolved key into the
        /// behaviour, so a later change takes effect only on start or resume.
        /// </summary>
        [InputReflectionValue]
        public string DestnationKey;//你的移动目标位置
        /// <summary>
        /// Fallback for the isRun input, which OnStart reads into useRunAnimation to pick run speed
        /// and run animation in OnUpdate.
        /// </summary>
        [LabelText(name = "目的地")]
        public bool isRun;

        /// <summary>
        /// When true, OnUpdate keeps moving the character even while the node is not Underway or
        /// the animation controller is not Running.
        /// </summary>
        [SerializeField]
        bool ignoreAnimationState;

        /// <summary>
        /// Each call returns a new behaviour, so per-run state such as targetPos and the re-resolve
        /// timer lives there rather than on the node asset.
        /// </summary>
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new MoveNodeV2Behaviour();
        }

        /// <summary>
        /// Seconds between periodic path re-resolves in OnUpdate, counted only while the animation
        /// state is stable, the character is on camera and timeScale is below 2; -1 turns this off.
        /// With the default of 5, an on-screen walker runs FindRoad again after 5 seconds of
        /// DeltaTime.
        /// </summary>
        public float reFindTnterval = 5;

        /// <summary>
        /// Holds the resolved target and the MoveModule quest, which is keyed by this instance from
        /// OnStart until OnEnd removes it.
        /// </summary>
        public class MoveNodeV2Behaviour : GenericCharacterBehaviourFlowNodeBehaviour<MoveNodeV2>
        {
            public bool DebugPath;
            /// <summary>
            /// FindRoad sets this to negativeInfinity first and leaves it there when the
            /// destination cannot be resolved; OnFaildedV2 samples the navmesh around it.
            /// </summary>
            public Vector3 targetPos;
            /// <summary>
            /// Seconds accumulated toward reFindTnterval; reset on start and after every re-resolve
            /// in OnUpdate.
            /// </summary>
            float reFindProgress;

            /// <summary>
            /// Set only by the Facility and FacilityDoor cases; its Room goes along with the move
            /// quest.
            /// </summary>
            MapFacility currentFacility;
            string destnationKey;
            /// <summary>
            /// Only a succeed result from MoveTick sets this true; OnEnd reads it to choose the
            /// exit port.
            /// </summary>
            bool isArrive = false;
            bool isRun = false;
            /// <summary>
            /// Position at the last update with an unchanged animation state. A state change
            /// re-resolves the path only if the character has moved more than 0.1 from here.
            /// </summary>
            Vector3 lastRunPos;

            /// <summary>
            /// Appends True or False from ContainPorperty, that is, whether memory still holds the
            /// destination key.
            /// </summary>
            protected override string OnGetState()
            {
                return "正在前往" + this.CharacterBehaviourGraphBehaviour.Memory.ContainPorperty(this.destnationKey).ToString();
            }

            /// <summary>
            /// Resolves targetPos from destnationType and registers a move quest for it. It is
            /// called from OnStart, on animation state changes, on the periodic timer and after a
            /// facility path fails. It may End the node itself when the key is missing from memory
            /// or a slot cannot be read, which is why OnStart checks state afterwards.
            /// </summary>
            void FindRoad()
            {
                // Cleared first so that a failed lookup in this call cannot reuse a target or
                // facility from an earlier call.
                targetPos = Vector3.negativeInfinity;
                this.currentFacility = null;
                // A static position, or a character given by the targetCharacter input, needs no
                // memory entry. Every other kind ends the node at once when the key is absent from memory.
                if (destnationType != DestinationType.StaticPosition
                    && !(destnationType == DestinationType.Character && TryGetInputValue("targetCharacter", out global::Zennerix.CharacterSystem.CharacterEntity _)))
                {
                    if (CharacterBehaviourGraphBehaviour.Memory.ContainPorperty(destnationKey) == false)
                    {
                        isArrive = false;
                        End();
                        return;
                    }
                }
                switch (destnationType)
                {
                    case DestinationType.GameObject:
                        GameObject obj = GetMemoryValue<GameObject>(destnationKey);
                        // A missing or destroyed object breaks out with targetPos still
                        // negativeInfinity, and the quest is still registered below.
                        if (!obj)
                        {
                            break;
                        }
                        // A NavTargetBounds on the object supplies a random point inside its
                        // bounds instead of the transform position.
                        if (obj.TryGetComponent<FrameworkNs.NavMeshNs.NavTargetBounds>(out var navTargetBounds))
                        {
                            targetPos = navTargetBounds.GetRandomPosition();
                        }
                        else
                        {
                            // Random.Range with int arguments excludes the maximum, so each of the
                            // x and z offsets is -1 or 0. An object at (10,0,10) yields (9,0,9),
                            // (9,0,10), (10,0,9) or (10,0,10).
                            targetPos = obj.transform.position + new Vector3(global::UnityEngine.Random.Range(-1, 1), 0, global::UnityEngine.Random.Range(-1, 1));
                        }
                        break;
                    case DestinationType.Facility:
                        MapFacility currentFacility;
                        if (TryGetMemoryValue<MapFacility>(destnationKey, out currentFacility))
                        {
                            this.currentFacility = currentFacility;
                            targetPos = this.currentFacility.GetFacilityWorldPositionCenter();
                        }
                        break;
                    // Reached only after a Facility path fails in OnUpdate. Targets the first door
                    // furniture in the facility's room; with no door, targetPos stays
                    // negativeInfinity.
                    case DestinationType.FacilityDoor:
                        MapFacility currentFacility2;
                        if (TryGetMemoryValue<MapFacility>(destnationKey, out currentFacility2))
                        {
                            this.currentFacility = currentFacility2;
                            foreach (var item in this.currentFacility.Room.FurnitureInstances)
                            {
                                if (item.furniture.FurnitureType.isDoor)
                                {
                                    targetPos = item.Furnitureinstance.transform.position;
                                    break;
                                }
                            }
                        }
                        break;
                    case DestinationType.Furniture:
                        FurnitureInstance furnitureInstance;
                        // The Furnitureinstance check rejects a destroyed Unity object and leaves
                        // targetPos unresolved.
                        if (TryGetMemoryValue<FurnitureInstance>(destnationKey, out furnitureInstance) && furnitureInstance.Furnitureinstance)
                        {
                            targetPos = furnitureInstance.Furnitureinstance.transform.position;
                        }
                        break;
                    case DestinationType.Slot:
                        InteractiveSlot interactiveSlot;
                        // Unlike the other kinds, a missing or destroyed slot ends the node at
                        // once through outNotArrive.
                        if (!TryGetMemoryValue<InteractiveSlot>(destnationKey, out interactiveSlot) || !interactiveSlot)
                        {
                            isArrive = false;
                            End();
                            return;
                        }
                        else
                        {
                            targetPos = interactiveSlot.GetWaitPosition();
                        }
                        break;
                    case DestinationType.ClassSit:
                        FurnitureInstance furnitureInstance1;
                        if (TryGetMemoryValue<FurnitureInstance>(destnationKey, out furnitureInstance1) && furnitureInstance1.Furnitureinstance)
                        {
                            targetPos = furnitureInstance1.Furnitureinstance.transform.position;
                        }
                        break;
                    case DestinationType.empty1:
                        Debug.LogError("鞋盒已废弃");
                        End();
                        return;
                    case DestinationType.Point:
                        if (TryGetMemoryValue<Vector3>(destnationKey, out var targetPoint))
                        {
                            targetPos = targetPoint;
                        }
                        break;
                    case DestinationType.StaticPosition:
                        // A connected StaticPosition input overrides the node's field.
                        targetPos = GetInputValue("StaticPosition", Node.StaticPosition);
                        break;
                    case DestinationType.Character:
                        // The targetCharacter input takes precedence; memory is consulted only
                        // when that port yields no character.
                        if (TryGetInputValue("targetCharacter", out global::Zennerix.CharacterSystem.CharacterEntity targetCharacter))
                        {
                            targetPos = targetCharacter.Position;
                        }
                        else
                        {
                            if (TryGetMemoryValue<global::Zennerix.CharacterSystem.CharacterEntity>(destnationKey, out global::Zennerix.CharacterSystem.CharacterEntity targetCharacter2))
                            {
                                targetPos = targetCharacter2.Position;
                            }
                        }
                        break;
                    case DestinationType.FollowableTarget:
                        // Uses the target's position at resolve time; later movement is picked up
                        // only by the next FindRoad.
                        if (TryGetMemoryValue<I_FollowableTarget>(destnationKey, out var target))
                        {
                            targetPos = target.GetPosition();
                        }
                        break;
                }

                // currentFacility is cleared at the start of each call, so only a facility found
                // in this call passes its room here.
                if (currentFacility != null)
                {
                    // The behaviour itself keys the quest, matching MoveTick and RemoveQuest(this)
                    // in OnEnd; each re-resolve calls RegisterQuest again with the new target.
                    Module<MoveModule>.Instance.RegisterQuest(CharacterEntity, targetPos, this, destnationType, isRun, currentFacility.Room);
                }
                else
                {
                    Module<MoveModule>.Instance.RegisterQuest(CharacterEntity, targetPos, this, destnationType, isRun);
                }
            }

            /// <summary>
            /// Also run by OnResume, so a resumed node reads its key again and starts the search
            /// over. The key must be set before RefreshDestnationType and FindRoad read it.
            /// </summary>
            protected override void OnStart()
            {
                destnationKey = GetInputValue("DestnationKey", Node.DestnationKey);
                reFindProgress = 0;
                RefreshDestnationType();
                FindRoad();

                // FindRoad may have ended the node. In that case the animation controller stays
                // unset and OnUpdate returns early.
                if (this.state == NodeBehaviourState.End)
                {
                    return;
                }

                useRunAnimation = GetInputValue("isRun", Node.isRun);
                animationStateController = CharacterEntity.CharacterAnimationController;
                lastRunPos = CharacterEntity.Position;
            }

            /// <summary>
            /// Infers the destination kind from the memory value under the key. Most tests compare
            /// exact runtime types, so a subclass of one of those types falls through and may end
            /// as none, while Vector3 and I_FollowableTarget use is. A value that matches an
            /// earlier test never reaches a later one.
            /// </summary>
            void RefreshDestnationType()
            {
                destnationType = DestinationType.none;
                if (TryGetMemoryValue<object>(this.destnationKey, out var value)
                    && value != null)
                {
                    if (value.GetType() == typeof(global::Zennerix.CharacterSystem.CharacterEntity))
                    {
                        destnationType = DestinationType.Character;
                    }
                    else if (value.GetType() == typeof(FurnitureInstance))
                    {
                        destnationType = DestinationType.Furniture;
                    }
                    else if (value.GetType() == typeof(InteractiveSlot))
                    {
                        destnationType = DestinationType.Slot;
                    }
                    else if (value is Vector3)
                    {
                        destnationType = DestinationType.Point;
                    }
                    else if (value.GetType() == typeof(MapFacility))
                    {
                        destnationType = DestinationType.Facility;
                    }
                    else if (value.GetType() == typeof(GameObject))
                    {
                        destnationType = DestinationType.GameObject;
                    }
                    else if (value is I_FollowableTarget)
                    {
                        destnationType = DestinationType.FollowableTarget;
                    }
                    else
                    {
                        destnationType = DestinationType.none;
                    }
                }
                else
                {
                    // Memory has no value, or a null one, so the node's flags decide, with
                    // useSataticPoint checked before findCharacter.
                    if (Node.useSataticPoint)
                    {
                        destnationType = DestinationType.StaticPosition;
                    }
                    else if (Node.findCharacter)
                    {
                        destnationType = DestinationType.Character;
                    }
                    else
                    {
                        destnationType = DestinationType.none;
                    }
                }
            }

            /// <summary>
            /// Each frame this advances the animation controller, picks the speed and the walk or
            /// run animation, re-resolves the path when needed, then moves one step through
            /// MoveModule and reacts to its result.
            /// </summary>
            protected override void OnUpdate()
            {
                //路径动画更新
                if (animationStateController == null)
                {
                    return;
                }
                // Read before Update, so that a state change caused by this frame's Update can be
                // spotted at the comparison further down.
                var status = animationStateController.Status;
                var delta = CharacterBehaviourGraphBehaviour.DeltaTime;
                var unscaledDeltaTime = CharacterBehaviourGraphBehaviour.UnscaleDeltaTime;
                // With zero or negative delta, as when paused, the controller is not advanced.
                if (delta > 0)
                {
                    animationStateController.Update(delta, unscaledDeltaTime);
                }

                if (state != NodeBehaviourState.Underway)
                {
                    if (Node.ignoreAnimationState == false)
                    {
                        return;
                    }
                }
                if (animationStateController == null)
                {
                    return;
                }

                var currentState = animationStateController.Status;
                if (currentState != AnimationStateController.State.Running)
                {
                    if (Node.ignoreAnimationState == false)
                    {
                        return;
                    }
                }
                // Falls back to the Normal animation state config when the controller has no
                // current element.
                var element = animationStateController.CurrentElement ?? Module<CharacterModule>.Instance.GetCharacterAnimationStateConfigElement(CharacterAnimationState.Normal);
                float moveSpeed2 = (useRunAnimation ? element.RunSpeed : element.WalkSpeed);
                // For example, RunSpeed 4 with MovementFactor 0.5 and a MoveSpeedFactor of 1.5
                // gives 4 × 0.5 × 1.5 = 3 per second.
                moveSpeed2 *= element.MovementFactor * CharacterEntity.MoveSpeedFactor.Value;
                if (useRunAnimation)
                {
                    CharacterEntity.animationID = element.Run.Animation;
                }
                else
                {
                    CharacterEntity.animationID = element.Walk.Animation;
                }
                if (status != currentState)//状态变化重新获得也许值部分数据
                {
                    // Re-resolves only below timeScale 2 and only after real movement. lastRunPos
                    // is not updated in this branch, so the 0.1 test measures from the last stable
                    // frame.
                    if (Module<TimeModule>.Instance.timeScale < 2)
                    {
                        if (Vector3.Distance(lastRunPos, CharacterEntity.Position) > 0.1f)
                        {
                            FindRoad();
                            reFindProgress = 0;
                        }
                    }
                }
                else//稳定状态数据移除必要数据
                {
                    lastRunPos = CharacterEntity.Position;

                    // The periodic re-resolve runs only for characters in the camera view.
                    if (CharacterEntity.isInCamera)
                    {
                        if (Node.reFindTnterval != -1)
                        {
                            if (Module<TimeModule>.Instance.timeScale < 2)
                            {
                                reFindProgress += DeltaTime;
                                if (reFindProgress >= Node.reFindTnterval)
                                {
                                    FindRoad();
                                    reFindProgress = 0;
                                }
                            }
                        }
                    }
                }

                // MoveTick is skipped when DeltaTime is not positive, though the animation and
                // re-resolve work above has already run.
                if (DeltaTime <= 0)
                {
                    return;
                }
                MoveQuestState moveState = Module<MoveModule>.Instance.MoveTick(CharacterEntity, moveSpeed2, DeltaTime, this);

                switch (moveState)
                {
                    case MoveQuestState.succeed:
                        isArrive = true;
                        End();
                        break;
                    case MoveQuestState.failed:
                        // A failed facility path retries once at the facility door. The kind is
                        // now FacilityDoor, so a second failure takes the else branch: Facility
                        // fails, the FacilityDoor retry fails, then OnFaildedV2 runs and the node
                        // leaves through outNotArrive.
                        if (this.destnationType == DestinationType.Facility)
                        {
                            this.destnationType = DestinationType.FacilityDoor;
                            FindRoad();
                        }
                        else
                        {
                            OnFaildedV2();
                            isArrive = false;
                            End();
                        }
                        break;
                    // A timeout ends the node without the recovery that OnFaildedV2 performs.
                    case MoveQuestState.timeout:
                        isArrive = false;
                        End();
                        break;
                    case MoveQuestState.moving:
                    case MoveQuestState.rotating:
                    // The node keeps waiting on these, including when MoveModule cannot find the
                    // character.
                    case MoveQuestState.characterNotFound:
                        break;
                }
            }

            void OnFailded()
            {
                if (Module<WorldNs.MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(CharacterEntity.Position, out var needSetPoint))
                {
                    CharacterEntity.SetPosition(needSetPoint);
                }
            }

            /// <summary>
            /// Recovery after a failed path. It runs only when SamplePosition finds the navmesh
            /// within 2.4748738 of the target; otherwise nothing is moved. Attendance characters
            /// try the configured stuck behaviour, then a valid point near themselves, then gate 0.
            /// Other characters try a valid point near themselves or return to attendance.
            /// </summary>
            void OnFaildedV2()
            {
                if (Module<WorldNs.MapModule>.Instance.NavMeshSubModule.SamplePosition(targetPos, out var validPosition, 2.4748738f))
                {
                    if (CharacterEntity.IsAttendance)
                    {
                        // A StuckBehaviorId of 0 skips the stuck check.
                        if (Module<MoveModule>.Instance.MoveModuleConfig.StuckBehaviorId != 0)
                        {
                            if (Module<MoveModule>.Instance.IsStuck(CharacterEntity))
                            {
                                CharacterEntity.AddBehaviourById(Module<MoveModule>.Instance.MoveModuleConfig.StuckBehaviorId);
                                return;
                            }
                        }

                        if (Module<WorldNs.MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(CharacterEntity.Position, out var pos))
                        {
                            CharacterEntity.SetPosition(pos);
                            return;
                        }
                        else
                        {
                            //也许中心教学楼也不通，但是可以专门开辟一个大门
                            var targetPos2 = FrameworkNs.Module<MapModule>.Instance.MaplandSubModule.GetGatePosition(0);
                            if (Module<WorldNs.MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(targetPos2, out var pos2))
                            {
                                CharacterEntity.SetPosition(pos2);
                                return;
                            }
                            else
                            {
                                // The gate position is used as it is when no valid navmesh point
                                // is found near it.
                                CharacterEntity.SetPosition(targetPos2);
                            }
                        }
                    }
                    else
                    {
                        if (Module<WorldNs.MapModule>.Instance.NavMeshSubModule.TryGetValidPosition(CharacterEntity.Position, out var needSetPoint2))
                        {
                            CharacterEntity.SetPosition(needSetPoint2);
                        }
                        else
                        {
                            // With no valid point near the character, it is sent back to
                            // attendance instead of being moved.
                            CharacterEntity.ReturnToAttendance();
                        }
                    }
                }
            }

            /// <summary>
            /// Resuming re-runs OnStart in full: a new key lookup, a timer reset, a fresh FindRoad
            /// and a new quest registration.
            /// </summary>
            protected override void OnResume()
            {
                base.OnResume();
                OnStart();
            }

            /// <summary>
            /// Null before OnStart completes and after OnEnd; OnUpdate does nothing while it is
            /// null.
            /// </summary>
            AnimationStateController animationStateController;
            DestinationType destnationType;
            /// <summary>
            /// Removes the quest before choosing the port, then plays idle and hides a visible
            /// broom bag item.
            /// </summary>
            protected override void OnEnd()
            {
                Module<MoveModule>.Instance.RemoveQuest(this);
                animationStateController = null;
                if (isArrive)
                {
                    OutPutNodeName = "outArrive";
                }
                else
                {
                    OutPutNodeName = "outNotArrive";
                }
                //到达目的地的强制动作
                Module<CharacterModule>.Instance.GetCharacterAnimationStateConfigElement(CharacterEntity).Idle.Play(CharacterEntity);
                //停止播放victor扫把动画
                var bagItem = CharacterEntity.BagItem?.Find(i => i?.template.Id == Module<FestivalModule>.Instance.config.halloweenBroomID && i.Visable);
                if (bagItem != null)
                {
                    bagItem.isVisable = false;
                }
            }

            /// <summary>
            /// Set in OnStart from the isRun input and used on each update for speed and animation.
            /// </summary>
            bool useRunAnimation;
        }
    }
}
