/*
 * Drives a player-controlled character in third person. SetCharacter places this transform from
 * the registered president's saved pose or the first school gate and snaps it onto the NavMesh. It
 * then binds the character as the "ControlActor" of an event circle and plays that circle. Each
 * Update advances the character's animation controller and, only while it reports Running, turns
 * the latest input into a camera-relative direction and dispatches on mode. Normal mode moves and
 * animates the character and scans for doors, interaction slots, talk targets and portals, while
 * OnInteract enters Interactive or Talk mode by forcing nodes of the character's current
 * behaviour. SetCharacter must run before the first Update, which reads controlCharacter and the
 * "ControlActor" entry without checks.
 */
using Cinemachine;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs;
using static CharacterBehaviour.FollowActorNode;
using static CharacterBehaviour.InteractiveNode;
using static CharacterBehaviour.MoveNode;
using static CharacterBehaviour.WaiteNode;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.HighlightFrameNs;
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EventCircle;

namespace ProjectSchoolNs
{
    public class ThridPersonController : MonoBehaviour
    {
        /// <summary>
        /// Camera target group; LookOverWride is added with weight 1 and radius 3 when talk mode
        /// starts and removed when it ends.
        /// </summary>
        public Cinemachine.CinemachineTargetGroup group;

        /// <summary>
        /// Turned off in every mode other than Normal and near doors or after a portal jump;
        /// FindDoor turns it back on at the start of each Normal frame.
        /// </summary>
        public NavMeshAgent agent;
        /// <summary>
        /// Lerp factor per unscaled second for turning toward the move direction; for example 10 at
        /// 60 fps gives t of about 0.17 per frame.
        /// </summary>
        public float rotateSpeed;

        public EventCircleInstanceV2 eventCircle;
        /// <summary>
        /// Seconds without movement input before the Idle animation is keyed with its own speed
        /// instead of the stand speed.
        /// </summary>
        public float idleTime;
        /// <summary>
        /// Unscaled seconds since the last frame with movement input; reset to 0 whenever the
        /// character moves.
        /// </summary>
        float idleProgress;
        public PlayCharacterAnimation walkAnimation;
        public PlayCharacterAnimation runAnimation;
        public PlayCharacterAnimation stand;
        public PlayCharacterAnimation idle;

        public void Inlt()
        {

        }
        /// <summary>
        /// No code in this class assigns it, so it keeps its default of 0 and animation keys are
        /// computed against Time.unscaledTime from zero.
        /// </summary>
        float startTime;
        /// <summary>
        /// Order matters here: the pose is fixed first, the event circle is bound and played, and
        /// only then is the character moved to the actor point, which by then equals this
        /// transform.
        /// </summary>
        public void SetCharacter(CharacterEntity controlCharacter)
        {
            // A registered president restores its saved position and Y rotation; otherwise the
            // president is made visible and placed at the first school gate.
            if (Module<PresidentModule>.Instance.isRegister)
            {
                transform.position = Module<PresidentModule>.Instance.President.Position;
                transform.rotation = Quaternion.Euler(0, Module<PresidentModule>.Instance.President.RotationY, 0);
            }
            else
            {
                Module<PresidentModule>.Instance.President.SetVisable(true);
                transform.position = Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position;
                transform.rotation = Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.rotation;
            }
            // Falls back to the gate when no NavMesh point lies within 1 unit, or when the sampled
            // point maps to a grid cell with y below 0, so a saved pose off the mesh cannot strand
            // the character.
            if (!NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 1, NavMesh.AllAreas)
                || ProjectSchoolNs.WorldNs.TiledMapTransfrom.WorldPosToGridPosToInt3(hit.position).y < 0)
            {
                transform.position = Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position;
            }

            // Disabling and re-enabling the agent after the teleport places it on the NavMesh at
            // the new position instead of where it was before.
            if (TryGetComponent<NavMeshAgent>(out NavMeshAgent agent))
            {
                agent.enabled = false;
                agent.enabled = true;
            }
            this.controlCharacter = controlCharacter;
            eventCircle.transform.position = transform.position;
            // The "ControlActor" key is the role name that every later ActorsDic lookup in this
            // class depends on.
            Dictionary<string, List<CharacterEntity>> dic = new Dictionary<string, List<CharacterEntity>>();
            dic.Add("ControlActor", new List<CharacterEntity>() { controlCharacter });
            // Each existing actor is tied to this circle before SetData so binding sees
            // initialised actors.
            foreach (var item in eventCircle.Actors)
            {
                item.currentEventCircle = eventCircle;
                item.InltActor(eventCircle);
            }
            eventCircle.SetData(new PlaceFinderTools.Place(), dic, null);
            eventCircle.BindingActor();

            // The actor point is set to this transform before ForceSetActorOK and Play, so the
            // circle starts with the character where the controller stands.
            eventCircle.ActorsDic["ControlActor"].actorPoint.position = transform.position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.rotation = transform.rotation;
            eventCircle.ForceSetActorOK();
            eventCircle.Play();
            // The previous flag is saved here and written back in OnDisable.
            TempDio = controlCharacter.isDio;
            controlCharacter.isDio = true;
            controlCharacter.SetIsSleep(false, true);
            Module<CharacterModule>.Instance.AttendanceLogin(controlCharacter);
            controlCharacter.SetPosition(eventCircle.ActorsDic["ControlActor"].actorPoint.transform.position);
            controlCharacter.SetRotation(eventCircle.ActorsDic["ControlActor"].actorPoint.transform.rotation.eulerAngles.y);
            UI_Main.Instance.ThirdPersonPanel.porperty.SetData(controlCharacter.CharacterInfo);
        }

        /// <summary>
        /// Clearing moveVector keeps input from before a disable from moving the character on the
        /// first frame back.
        /// </summary>
        private void OnEnable()
        {
            this.moveVector = Vector2.zero;
            Module<InputModule>.Instance.OnInteract += OnInteract;
            Module<InputModule>.Instance.OnMoveView += OnMoveView;
        }

 
        /// <summary>
        /// Unsubscribes from input, restores the saved isDio flag only if a character was ever set,
        /// and stops the event circle.
        /// </summary>
        private void OnDisable()
        {
            Module<InputModule>.Instance.OnMoveView -= OnMoveView;
            Module<InputModule>.Instance.OnInteract -= OnInteract;
            if (controlCharacter != null) { controlCharacter.isDio = TempDio; }
            eventCircle.Stop();
        }
        /// <summary>
        /// Ignored while the animation controller is not Running or the mode is not Normal; a talk
        /// target takes priority over an interactive slot.
        /// </summary>
        void OnInteract()
        {
            if (!canUpdate) { return; }
            if (mode != CharacterControllerMode.Normal) { return; }
            if (TalkTarget != null)
            {
                StartTalkMode();
            }
            else if (InteractiveTarget != null)
            {
                StartInteractive();
            }
        }
        public bool inside;
        public int FloorY;
        /// <summary>
        /// NonSerialized, so every instance starts in Normal at runtime whatever the inspector
        /// held.
        /// </summary>
        [NonSerialized]
        public CharacterControllerMode mode = CharacterControllerMode.Normal;
        /// <summary>
        /// When true, FindInteractiveSlot also accepts slots whose presidentCanUse is false.
        /// </summary>
        public bool canInteractiveAllSlot;
        /// <summary>
        /// Point kept 1 unit above the talk target and added to the camera group during talk mode.
        /// </summary>
        public Transform LookOverWride;
        float lerpProgress;
        /// <summary>
        /// Per frame: advance animation, bail out unless Running, build the move direction, run the
        /// current mode, then sync the actor point.
        /// </summary>
        void Update()
        {
            var charaState = controlCharacter.CharacterAnimationController.Status;
            controlCharacter.CharacterAnimationController.Update(Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.GameDeltaTime, Time.unscaledDeltaTime);
            // While the animation is not Running, canUpdate blocks OnInteract and the frame skips
            // movement, mode logic and actor sync.
            if (controlCharacter.CharacterAnimationController.Status != ProjectSchoolNs.CharacterNs.AnimationStateController.State.Running)
            {
                canUpdate = false;
                return;
            }
            else { canUpdate = true; }
            animationStateElement = controlCharacter.CharacterAnimationController.CurrentElement;
            Vector3 dir = PrepareBaseData();

            switch (mode)
            {
                case CharacterControllerMode.Normal:
                    UpdateNormalMode(dir);
                    break;
                case CharacterControllerMode.Interactive:
                    UpdateInteractiveMode(dir);
                    break;
                case CharacterControllerMode.Talk:
                    UpdateTalkMode();
                    break;
                case CharacterControllerMode.EventCircle:
                    UpdateEventcircleMode();
                    break;
            }
            // Runs after the mode update so the event circle actor sees this frame's final
            // position.
            ActorFollowTransform();
            UpdateViewMode();
        }

        void ActorFollowTransform()
        {
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.position = transform.position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.rotation = transform.rotation;
        }
        /// <summary>
        /// 控制角色（视角）移动
        /// </summary>
        /// <param name="dir"></param>
        public void OnMoveView(Vector2 dir)
        {
            // Only the latest input is kept; PrepareBaseData reads and clears it each frame, so
            // movement stops unless input arrives every frame.
            this.moveVector = dir;
        }
        private bool canUpdate;

        public float speed = 5f;
        public float runSpeed = 10f;


        Vector2 moveVector;
        public bool IsRun;
        bool _traversingLink;
        OffMeshLinkData _currLink;
        #region 基本逻辑实现
        ProjectSchoolNs.CharacterNs.CharacterAnimationStateConfigElement animationStateElement;

        /// <summary>
        /// 准备一些基础数据
        /// </summary>
        /// <returns></returns>
        Vector3 PrepareBaseData()
        {
            #region 计算移动方向
            // Only the camera's yaw is used; pitch and roll are zeroed so the direction stays
            // horizontal. With yaw 90 and input (0,1), the result is world (1,0,0).
            var armRotation = Module<ThirdPersonMode>.Instance.Camera.camera.transform.rotation.eulerAngles;
            armRotation.x = 0;
            armRotation.z = 0;

            Quaternion quaternion = Quaternion.Euler(armRotation);
            float temp = moveVector.x;
            var inputFloat = moveVector.y;
            moveVector = Vector2.zero;

            // Normalising keeps diagonal input from moving faster; zero input stays zero, which
            // yields Normal mode's idle branch.
            Vector3 dir = new Vector3(temp, 0, inputFloat).normalized;
            dir = quaternion * dir;
            return dir;
            #endregion
        }
        /// <summary>
        /// In event-circle mode the agent is off, is snapped to the character's position, and the
        /// actor point keeps following this transform.
        /// </summary>
        void UpdateEventcircleMode()
        {
            agent.enabled = false;
            agent.transform.position = controlCharacter.Position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.position = transform.position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.rotation = transform.rotation;
        }
        void UpdateUseItemMode()
        {
            agent.enabled = false;
            agent.transform.position = controlCharacter.Position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.position = transform.position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.rotation = transform.rotation;
        }
        void UpdateTalkMode()
        {
            agent.enabled = false;
            agent.transform.position = controlCharacter.Position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.position = transform.position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.rotation = transform.rotation;
            // Re-aimed every frame so the camera group follows a moving talk target.
            LookOverWride.position = TalkTarget.Position + Vector3.up;
        }
        /// <summary>
        /// Because dir is either zero or unit length, the 0.1 threshold means any movement input
        /// breaks out of interaction. A move node forces node 0 and returns to Normal, a follow
        /// node returns to Normal directly, and an interactive node is flagged to break while the
        /// mode stays Interactive.
        /// </summary>
        void UpdateInteractiveMode(Vector3 dir)
        {
            agent.enabled = false;
            agent.transform.position = controlCharacter.Position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.position = transform.position;
            eventCircle.ActorsDic["ControlActor"].actorPoint.transform.rotation = transform.rotation;
            if (dir.magnitude >= 0.1f)
            {
                var node = controlCharacter.currentBehaviour?.CurrentNodeBehaviour;
                switch (node)
                {
                    case MoveNodeBehaviour:
                        CharacterBehaviorUtility.ForceSetActiveNode(controlCharacter.currentBehaviour, 0);
                        agent.enabled = true;
                        mode = CharacterControllerMode.Normal;
                        return;
                    case FollowActorNodeBehaviour followActor:
                        agent.enabled = true;
                        mode = CharacterControllerMode.Normal;
                        return;
                    case InteractiveNodeBehaviour tempNode:
                        tempNode.BreakCondition = true;
                        break;
                    default:
                        break;
                }
            }
        }
        void UpdateNormalMode(Vector3 dir)
        {
#region 动作设置



#region 查找门
            // FindDoor enables the agent and disables it again if any furniture within DoorRange
            // has a door behaviour.
            FindDoor();
#endregion
#region 查找物体

            // In focus mode no targets are searched and both target marks are cleared.
            if (!Singleton<FocusManager>.Instance.IsFocusMode)
            {
                FindInteractiveSlot();

                FindTalkTarget();
            }
            else
            {
                UI_Main.Instance.ThirdPersonPanel.targetMark.SetTarget((InteractiveSlot)null);
                UI_Main.Instance.ThirdPersonPanel.targetMark.SetTarget((CharacterEntity)null);
            }
#endregion
            FindPortal();
            // Running latches: Shift down turns it on, Shift up turns it off, and it holds in
            // between.
            if (Module<InputModule>.Instance.IsShiftDown)
            {
                IsRun = true;
            }
            if (Module<InputModule>.Instance.IsShiftUp)
            {
                IsRun = false;
            }

            if (dir.magnitude >= 0.1f)
            {
                int animationKey = 0;
                if (IsRun)
                {
                    TryMove(dir, runSpeed);
                    runAnimation = animationStateElement.Run;

                    // The key for the chosen speed's animation is written to the first agent of
                    // the control actor so the circle plays walk or run.
                    animationKey = runAnimation.animationConfig.CalcutaleAnimationKey(startTime, runAnimation.Speed, Time.unscaledTime, false, 0);
                    eventCircle.ActorsDic["ControlActor"].agentList[0].animationKey = animationKey;
                }
                else
                {
                    TryMove(dir, speed);
                    walkAnimation = animationStateElement.Walk;
                    animationKey = walkAnimation.animationConfig.CalcutaleAnimationKey(startTime, walkAnimation.Speed, Time.unscaledTime, false, 0);
                    eventCircle.ActorsDic["ControlActor"].agentList[0].animationKey = animationKey;
                }

                // Rotation eases toward the move direction rather than snapping.
                agent.transform.rotation = Quaternion.Lerp(agent.transform.rotation, Quaternion.LookRotation(dir, Vector3.up),
                    rotateSpeed * Time.unscaledDeltaTime);
                idleProgress = 0;
            }
            else
            {
                idleProgress += Time.unscaledDeltaTime;
                int animationKey = 0;
                idle = animationStateElement.Idle;
                // Before idleTime elapses the Idle config is evaluated with the stand speed; after
                // it, with Idle's own speed.
                if (idleProgress > idleTime)
                {
                    animationKey = idle.animationConfig.CalcutaleAnimationKey(startTime, idle.Speed, Time.unscaledTime, false, 0);
                }
                else
                {

                    animationKey = idle.animationConfig.CalcutaleAnimationKey(startTime, stand.Speed, Time.unscaledTime, false, 0);
                }
                eventCircle.ActorsDic["ControlActor"].agentList[0].animationKey = animationKey;
            }

#endregion
        }

        /// <summary>
        /// Holds up to 4 overlaps; any further colliders in range are not seen.
        /// </summary>
        Collider[] portalBuffer = new Collider[4];

        void FindPortal()
        {
            // Tiny 0.1 radius on layer 25 only, so a portal fires only when the controller stands
            // inside its collider.
            int length = Physics.OverlapSphereNonAlloc(transform.position, 0.1f,portalBuffer, 1 << 25);
            for (int i = 0; i < length; i++)
            {
                if (portalBuffer[i].TryGetComponent<PresidentPortal>(out PresidentPortal portal))
                {
                    if (!portal.target) { continue; }
                    // The first portal whose target has NavMesh within 1 unit teleports the
                    // controller there; the agent is disabled so it does not pull the transform
                    // back, and FindDoor re-enables it next frame.
                    if (NavMesh.SamplePosition(portal.target.position, out NavMeshHit hit, 1, NavMesh.AllAreas))
                    {
                        agent.enabled = false;
                        transform.position = hit.position;
                        return;
                    }
                }
            }
        }
        #endregion
        bool TempDio;

        void UpdateViewMode()
        {
        }

        void UpdateInOutsideAndFloor()
        {
        }
        /// <summary>
        /// 启动交互模式
        /// </summary>
        public void StartInteractive()
        {
            mode = CharacterControllerMode.Interactive;
            controlCharacter.currentBehaviour.Memory.SetPorperty("InteractiveTarget", InteractiveTarget);
            CharacterBehaviorUtility.ForceSetActiveNode(controlCharacter.currentBehaviour, 1);
            InteractiveNodeBehaviour interactiveNode = CharacterBehaviorUtility.GetNodeBehaviour<InteractiveNodeBehaviour>(controlCharacter.currentBehaviour, 2);
            interactiveNode.BreakCondition = false;
        }

        public InteractiveSlot InteractiveTarget;
        public CharacterEntity TalkTarget;
        public EventCircleInstanceV2 EventCircleTarget;
        public CharacterEntity controlCharacter;
#region 说话和查找说话对象
        /// <summary>
        /// Writes "LookTarget" to behaviour memory, forces node 3, clears the wait node 4's break
        /// flag, and adds the look point above the target to the camera group.
        /// </summary>
        public void StartTalkMode()
        {
            mode = CharacterControllerMode.Talk;
            UI_Main.Instance.ThirdPersonPanel.CharacterTalkTitle.SetData(TalkTarget);
            controlCharacter.currentBehaviour.Memory.SetPorperty("LookTarget", TalkTarget);
            CharacterBehaviorUtility.ForceSetActiveNode(controlCharacter.currentBehaviour, 3);
            WaiteNodeBehaviour nodeBehaviour = CharacterBehaviorUtility.GetNodeBehaviour<WaiteNodeBehaviour>(controlCharacter.currentBehaviour, 4);
            nodeBehaviour.breakCondition = false;
            LookOverWride.position = TalkTarget.Position + Vector3.up;

            group.AddMember(LookOverWride, 1, 3);
        }

        /// <summary>
        /// Returns to Normal, lets wait node 4 finish if the behaviour has it, and drops the look
        /// point from the camera group.
        /// </summary>
        public void EndTalkMode()
        {
            mode = CharacterControllerMode.Normal;
            WaiteNodeBehaviour nodeBehaviour = CharacterBehaviorUtility.GetNodeBehaviour<WaiteNodeBehaviour>(controlCharacter.currentBehaviour, 4);
            if (nodeBehaviour != null)
            {
                nodeBehaviour.breakCondition = true;
            }
            group.RemoveMember(LookOverWride);
        }
#endregion
        /// <summary>
        /// Search radius for door furniture around the controller.
        /// </summary>
        public float DoorRange = 1;
        /// <summary>
        /// Reused every frame; cleared before each search.
        /// </summary>
        public List<FurnitureInstance> furnitures = new List<FurnitureInstance>(128);
        /// <summary>
        /// The Find predicate disables the agent as a side effect when it sees a door, and the loop
        /// stops at the first door found.
        /// </summary>
        void FindDoor()
        {
            furnitures.Clear();
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByPos(transform.position, furnitures, null, DoorRange);
            agent.enabled = true;
            if (furnitures.Count > 0)
            {
                foreach (var item in furnitures)
                {
                    if (item.behaviourList.Find((fb) => {
                        if (fb is DoorBehaviour)
                        {
                            agent.enabled = false;
                            return true;
                        }
                        return false;
                    }))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reused slot buffer, cleared before each search.
        /// </summary>
        List<InteractiveSlot> containter = new List<InteractiveSlot>();
        /// <summary>
        /// 查找交互物体
        /// </summary>
        void FindInteractiveSlot()
        {
            ray.origin = transform.position;
            ray.direction = transform.forward;

            containter.Clear();
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.FindAnyInteractiveSlotByPos(containter,transform.position, 2);
            float targetDistance = float.MaxValue;
            InteractiveSlot resultTarget = null;
            foreach (var item in containter)
            {
                var targetY = item.GetPosition().y;
                var y = Mathf.Abs(targetY - controlCharacter.Position.y);
                if (y > 1) { continue; }
                if (!canInteractiveAllSlot && !item.presidentCanUse) { continue; }
                if (item.isFull) { continue; }
                var dis = Vector3.Distance(transform.position, item.transform.position);
                if (dis < targetDistance)
                {
                    targetDistance = dis;
                    resultTarget = item;
                }

            }
            InteractiveTarget = resultTarget;
            UI_Main.Instance.ThirdPersonPanel.targetMark.SetTarget(InteractiveTarget);
        }
        Ray ray;
        public Vector3 hitBPoint;

        public float SectorAngle = 60;
        public float range = 3;
        /// <summary>
        /// True when the target is within SectorAngle on either side of the flat forward direction
        /// and within range in 3D. With the defaults, a target 2 units away at 45 degrees passes,
        /// while one at 70 degrees or 3.5 units away fails.
        /// </summary>
        bool CheckInRange(Vector3 position)
        {
            Vector3 dirToTarget = position - transform.position;
            dirToTarget.y = 0;

            Vector3 forwardXZ = transform.forward;
            forwardXZ.y = 0;

            if (Vector3.Angle(dirToTarget, forwardXZ) > SectorAngle)
            {
                return false;
            }

            if (Vector3.Distance(position, transform.position) > range)
            {
                return false;
            }
            return true;
        }
        HashSet<CharacterEntity> TalkContainer = new HashSet<CharacterEntity>();
        /// <summary>
        /// Picks the nearest character found near the controller using the 3 by 1 by 3 extent,
        /// skipping the controlled character, anyone already in an event circle and anyone outside
        /// the forward sector.
        /// </summary>
        void FindTalkTarget()
        {
            ray.origin = transform.position;
            ray.direction = transform.forward;
            TalkContainer.Clear();
            Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance.GetNearbyCharacter(transform.position, new Vector3(3, 1, 3), TalkContainer);
            float targetDistance = float.MaxValue;
            CharacterEntity resultTarget = null;
            foreach (var item in TalkContainer)
            {
                if (item == controlCharacter) { continue; }
                if (item.currentEventCircle != null) { continue; }
                var dis = Vector3.Distance(transform.position, item.Position);
                

                if (!CheckInRange(item.Position))
                {
                    continue;
                }
                if (dis < targetDistance)
                {
                    resultTarget = item;
                    targetDistance = dis;
                }
            }
            TalkTarget = resultTarget;
            UI_Main.Instance.ThirdPersonPanel.targetMark.SetTarget(TalkTarget);
        }

        /// <summary>
        /// Moves the transform directly, scaled by unscaled time so game time scale does not affect
        /// it; speed 5 over 0.02 s moves 0.1 units.
        /// </summary>
        void TryMove(Vector3 dir,float speed)
        {
            transform.position += dir * speed * Time.unscaledDeltaTime;
        }
    }
}
