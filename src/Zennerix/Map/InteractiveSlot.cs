/*
 * Runs one furniture interaction point where characters queue, walk in, use it for a while, pay
 * and leave. StartInteractive appends a CharacterHosting to CurrentCharacter, so index 0 is the
 * active user and the rest wait at the Lineofpoint transforms. UpdateInteractive, called each
 * frame, walks the user to the slot, fires start effects and sets inUse on arrival, then advances
 * Progress until it reaches UseTime and flags the hosting to leave. EndInteractive then charges
 * money, runs the completion and end effects, raises events and removes the hosting. The Timeline
 * methods drive the same state from a timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using CharacterBehaviour;
using static CharacterBehaviour.InteractiveNode;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.InteractiveNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using TriLibCore;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Zennerix.Map
{
	public class InteractiveSlot : SerializedMonoBehaviour, IInteractable, I_FollowableTarget
    {
        [UniqueId]
        public long id;
        /// <summary>
        /// Index 0 is the character using the slot and later entries are queued; removing index 0
        /// promotes the next one, which then walks in because inUse was cleared.
        /// </summary>
        [NonSerialized]
        public readonly List<CharacterHosting> CurrentCharacter = new();
        /// <summary>
        /// Queue waiting points; Start drops destroyed entries, and the last entry is both the wait
        /// position and the spot for the first queued character.
        /// </summary>
        public List<Transform> Lineofpoint = new();
        public UnityEvent onStartUse,onEndUse;
        public InteractiveSlotSelector Type;
        /// <summary>
        /// Set when the first character arrives or a timeline starts, and cleared when that user
        /// ends; UpdateInteractive branches on it between walking in and using.
        /// </summary>
        [NonSerialized]
        public bool inUse;
        /// <summary>
        /// Frame stamp that limits UpdateInteractive to one step per frame even if it is called
        /// several times.
        /// </summary>
        private int lastUpdateTimeFrame = -1;
        public float interactiveFollowSpeed = 10f;

        public CharacterEventEffect[] interactiveFuncation;
        public CharacterEventEffect[] startInteractiveFuncation;
        public CharacterEventEffect[] endInteractiveFuncation;
        public int Priority;
        public int moneyCost;
        public bool AllowInfiniteInteractive;
        public event Action<CharacterEntity> onEndInteract;
        public event Action<InteractiveSlot> onEndUseWithParameter;
        public Action<CharacterEntity> OnPayMoney;
        public MoneyUseType useType;
        public float DirtyIntensity;
        public int DirtyRange;

        public PointsPathUtils.PointsPath path;

        #region 变动后缓存数据

        /// <summary>优化缓存 所在坐标</summary>
        private int lastUpdatePositionFrame;

        private Vector3     optimizeCachePosition;
        public  Vector3     OptimizeCachePosition
        {
            // The position is recomputed at most once per frame; the height is replaced by the
            // grid layer times 3, so a slot on grid layer 2 reports y = 6.
            get
            {
                if (lastUpdatePositionFrame == Time.frameCount) return optimizeCachePosition;

                lastUpdatePositionFrame = Time.frameCount;
                var pos = transform.position;
                var gridPos = TiledMapTransfrom.WorldPosToGridPosToInt3(transform.position);
                optimizeCachePosition   = pos;
                optimizeCachePosition.y = gridPos.y * 3;

                return optimizeCachePosition;
            }
        }
        /// <summary>
        /// Starts as identity; SetOffset rebuilds it from a position and Euler rotation with unit
        /// scale.
        /// </summary>
        public Matrix4x4 offset           = Matrix4x4.identity;
        public Matrix4x4 GetOffset => offset;

        public void SetOffset(Vector3 position,Vector3 rotation)
        {
            offset = Matrix4x4.TRS(position,Quaternion.Euler(rotation),Vector3.one);
        }

        #endregion

        public CharacterBehaviourGroupV2 onDestorySlot;

        /// <summary>是否可被校长独占</summary>
        public bool presidentCanUse;


        /// <summary>总交互金额 考虑组织效率影响后的</summary>
        public int finalMoneyCost
        {
            // Uses the owning room's organization efficiency only when its type is MoneyCost,
            // otherwise 1, and rounds up: moneyCost 10 with efficiency 0.85 gives 8.5, charged as
            // 9. A missing furniture, room, facility or organization leaves the factor at 1.
            get
            {
                float efficiency = 1f;
                Organization organization = (OwnerFurniture?.Owner as Room)?.facility?.organization;
                if (organization && organization.efficiencyType == OrganizationEfficiencyType.MoneyCost)
                {
                    efficiency = organization.efficiency;
                }
                return Mathf.CeilToInt(moneyCost * efficiency);
            }
        }

        [NonSerialized]
        public StateMask stateMask;
        public long OwnerFurnitureInstanceId;

		public FurnitureInstance OwnerFurniture
		{
			get
			{
                // Resolved through the map module on every access, so it is null while the module
                // is absent or no furniture has that id; the setter stores only the id.
                return Module<MapModule>.Instance?.MapFurnitureSubModule?.GetFurnitureByInstanceId(OwnerFurnitureInstanceId);
			}
            set => OwnerFurnitureInstanceId = value.InstanceId;
        }
        public float UseTime;

		[Flags]
		public enum StateMask
		{
			None = 0,
			DisableService = 1 << 0,
		}

        [SerializeField]
        private PlayCharacterAnimation InteractiveAnimation;

        [SerializeField]
        private (float probability, PlayCharacterAnimation animation)[] randomInteractionAnimations;

        public PlayCharacterAnimation GetInteractionAnimation ()
        {
            // A null or empty random list falls back to the fixed animation; otherwise one entry
            // is picked weighted by its probability.
            if(randomInteractionAnimations.IsNullOrEmpty()) return InteractiveAnimation;
            var random = ProbabilityTool.GetCurOne(randomInteractionAnimations, tuple => tuple.probability);
            return random.animation;
        }

        /// <summary>
        /// 是否使用动画状态机
        /// </summary>
        [SerializeField]
        public bool UseAnimationState;
        
        /// <summary>
        /// 可随机的动画
        /// </summary>
        [SerializeField]
        public CharacterAnimationStateWeight WaitAnimationState;

        [SerializeField]
        public PlayCharacterAnimation WaiteAnimation;

        [SerializeField]
        private (float probability, PlayCharacterAnimation animation)[] randomWaiteAnimations;

        public PlayCharacterAnimation WalkAnimation;

        /// <summary>
        /// Chosen once per character in StartInteractive and stored as that hosting's
        /// waitAnimation.
        /// </summary>
        public PlayCharacterAnimation GetWaiteAnimation()
        {
            if(randomWaiteAnimations.IsNullOrEmpty())
                return WaiteAnimation;
            
            var random = ProbabilityTool.GetCurOne(randomWaiteAnimations, tuple => tuple.probability);

            return random.animation;
        }

        /// <summary>
        /// Seconds of game time, scaled by the service speed factor, since the user started;
        /// compared against UseTime and used as the path fraction Progress / UseTime.
        /// </summary>
        [NonSerialized]
        public float Progress = 0;
        [NonSerialized]
		public int index;

        /// <summary> 获取交互位置 </summary>
        public Vector3 GetWaitPosition()
        {
            // Scans from the last point back and returns the first one still alive, falling back
            // to the slot itself.
            var points =  Lineofpoint;
            if (points is {Count: > 0})
            {
                for (int i = Lineofpoint.Count - 1; i >= 0; i--)
                {
                    var waitPoint = Lineofpoint[i];
                    if (waitPoint)
                    {
                        return waitPoint.transform.position;
                    }
                }
            }

            return transform.position;
        }

        public bool isFull
        {
            get
            {
                // With points, capacity is one user plus one per point, so two points fill at
                // three characters; without points the slot is full as soon as anyone is in it.
                var points = Lineofpoint;
                if (points is {Count: > 0})
                {
                    return (CurrentCharacter?.Count ?? 0) >= Lineofpoint.Count + 1;
                }
                else
                {
                    return CurrentCharacter == null || CurrentCharacter.Count > 0;
                }
            }
        }

        private void Start()
        {
            // Destroyed transforms compare false, so only live points remain for the queue
            // indexing in UpdateInteractive.
            Lineofpoint?.RemoveAll(t => !t);
        }

        public InteractiveType InteractiveType => InteractiveType.InteractiveSlot;
		


		#region SceneIcon

        [Tooltip("是否交互时显示sceneicon，并在交互结束时隐藏")]
		public bool showSceneiconOnUse;
		[SceneIconElementSelecter]
		public Guid balloonKey;
		[EventRef]
        public string balloonAudio;
    
		private SceneIconElementGroup sceneIcon;
		#endregion

		public void StartInteractive(CharacterHosting character)
		{
			// Appending means the first caller becomes the user and later callers join the queue
			// behind it.
			CurrentCharacter.Add(character);
			character.waitAnimation = GetWaiteAnimation();
            character.curSlot = this;
            if (DirtyIntensity != 0)
            {
                // The int overload of Random.Range excludes its maximum, hence the +1: DirtyRange
                // 1 picks an offset of -1, 0 or 1 on each of x and z around the slot's cell.
                var gridPos = TiledMapTransfrom.WorldPosToGridPosToVector3Int(transform.position) + 
                    new Vector3Int(Random.Range(-DirtyRange, DirtyRange + 1), 0, Random.Range(-DirtyRange, DirtyRange + 1));
                // Dirt is only applied when the randomly chosen cell lies inside the map.
                if (Module<MapModule>.Instance.CheckPointInMap(gridPos))
                {
                    Module<MapModule>.Instance.CleanlinessSubModule
                        .ModifyCleanlinessUnsafe(gridPos, DirtyIntensity, false);
                }
            }
            // The icon handle lives in one field, so a later character starting here replaces the
            // reference that EndInteractive hides.
            if (showSceneiconOnUse && balloonKey != Guid.Empty)
            {
	            sceneIcon = SceneIconElementGroup.CreateSingleIcon(balloonKey, character.character, balloonAudio
                    , default);
            }
            // The map module and the interactive module are notified first, then the character's
            // own start event runs.
            Module<MapModule>.Instance.MapFurnitureSubModule.OnCharacterInteractiveFurniture?.Invoke(OwnerFurniture, this);
            Module<InteractiveModule>.Instance.ReportStartInteractive(character.node, this);
            character.character.OnStartInteractive?.Invoke(this);
        }

		public void UpdateInteractive()
		{
			if (CurrentCharacter.Count == 0) return;

			float deltaTime = Module<TimeModule>.Instance.GameDeltaTime;

			//特殊情况 校长 只有3D个时候
			if (Module<ThirdPersonMode>.Instance.isEnable
			    && CurrentCharacter[0].character == Module<PresidentModule>.Instance.President && deltaTime == 0)
			{
				// When the third-person mode is on, the user is the president and game time is
				// stopped, real unscaled time drives the slot so the president's interaction still
				// moves.
				deltaTime = Time.unscaledDeltaTime;
			}

			//时间为0不更新
			if (deltaTime == 0) return;
			
			//防止一帧推进多帧
			if (lastUpdateTimeFrame == Time.frameCount)
			{
				return;
			}
			// Records the frame only after the zero-time check, so a paused frame does not block a
			// later call in the same frame.
			lastUpdateTimeFrame = Time.frameCount;
			
			float moveSpeed;
			Vector3 currentPos, toPos, toDir;

			Transform self = transform;
			
			if (!inUse)
			{
				// Walk-in phase: CustonData.y tracks the animation playing, 2 for walking and 3
				// for the interaction, so each animation starts only once.
				moveSpeed       = CurrentCharacter[0].character.GetWalkSpeed();
				currentPos      = CurrentCharacter[0].character.Position;
				toPos           = self.position;
                if (CurrentCharacter[0].CustonData.y != 2)
                {
                    WalkAnimation.Play(CurrentCharacter[0].character);
                    CurrentCharacter[0].CustonData.y = 2;
                }

				// Distance is capped at deltaTime times walk speed: speed 2 and delta 0.05 move
				// the character at most 0.1 units this frame.
				CurrentCharacter[0].character.SetPosition(Vector3.MoveTowards(currentPos, toPos, deltaTime * moveSpeed));

				toDir = toPos - currentPos;
				// toDir is measured from the position before this frame's move, so arrival is
				// detected on the frame after the character comes within 0.1 units.
				if (toDir.magnitude > 0.1f)
				{
					CurrentCharacter[0].character.SetRotation(Mathf.Lerp(Quaternion.LookRotation(toDir, Vector3.up).eulerAngles.y,
						CurrentCharacter[0].character.RotationY, deltaTime * moveSpeed));
				}
				else
				{
					// On arrival the start effects run with owner set, startTime and started are
					// recorded, Progress resets and the character turns to the slot's facing.
					// EndInteractive runs completion and end effects only for a hosting marked
					// started.
					inUse = true;
					if (startInteractiveFuncation != null) //调用开始交互效果
					{
						foreach (var effect in startInteractiveFuncation)
						{
							if (effect != null)
							{
								effect.owner = this;
								effect.Invoke(CurrentCharacter[0].character);
							}
						}
					}

					CurrentCharacter[0].startTime = Module<TimeModule>.Instance.totalTime;
					CurrentCharacter[0].started = true;
					onStartUse?.Invoke();
					Progress = 0;
					CurrentCharacter[0].character.SetRotation(self.rotation.eulerAngles.y);
                    if (CurrentCharacter[0].CustonData.y != 3)
                    {
                        CurrentCharacter[0].CustonData.y = 3;
                        GetInteractionAnimation().Play(CurrentCharacter[0].character);

                    }
                }
			}
			else if (inUse && !CurrentCharacter[0].infiniteTime && Progress >= UseTime)
			{
				// A finite interaction that has run its full UseTime flags the user to leave; the
				// hosting stays in the list until EndInteractive removes it.
				CurrentCharacter[0].CustonData.x = 2;
			}
			else
			{
	
				// The speed factor stays 1 unless a facility service is registered for this slot
				// type, uses efficiency and has runtime data. With factor 1.5 and delta 0.2,
				// Progress gains 0.3.
				float speedFactor = 1;
				
				if (Module<FacilityServiceModule>.Instance.slotServiceDict.TryGetValue(Type.InteractiveSlotTypeID,
					    out var service) && service.useEfficiency)
				{
					if (Module<FacilityServiceModule>.Instance.runtimeData.TryGetValue(service.Id, out var runtime))
					{
						speedFactor *= runtime.GetSpeedFactor(service);
					}
				}
				
                Progress += deltaTime * speedFactor;
                // With a path, the point at fraction Progress / UseTime is taken in slot-local
                // space and converted to world space, and the character turns toward it before
                // moving onto it.
                if (path != null && path.points.Count > 0)
                {

                    Vector3 curPos = CurrentCharacter[0].character.Position; 

                    Vector3 toPointPos = path.GetPointInPaths(Progress / UseTime);
                    float toAngleY = Quaternion.LookRotation(self.TransformPoint(toPointPos) - curPos, Vector3.up).eulerAngles.y;

                    CurrentCharacter[0].character.SetRotation(toAngleY);
                    CurrentCharacter[0].character.SetPosition(self.TransformPoint(toPointPos));
                }
                else
                {

                    // Without a path the character faces the slot's direction and is eased toward
                    // the slot position at interactiveFollowSpeed.
                    CurrentCharacter[0].character.SetRotation(self.rotation.eulerAngles.y);
                    CurrentCharacter[0].character.SetPosition(Vector3.Lerp(CurrentCharacter[0].character.Position, self.position, deltaTime * interactiveFollowSpeed));
                }

                // Checked again after advancing so completion is flagged in the same frame that
                // Progress crosses UseTime.
                if (!CurrentCharacter[0].infiniteTime && Progress >= UseTime)
				{
					CurrentCharacter[0].CustonData.x = 2;
				}
			}

			// Queued characters from index 1 onward walk to their waiting points; CustonData.y is
			// 2 while moving and 1 once standing.
			for (int i = 1; i < CurrentCharacter.Count; i++)
			{
				moveSpeed = CurrentCharacter[i].character.GetWalkSpeed();
				currentPos = CurrentCharacter[i].character.Position;
                Transform waitTrans = self;
                if (Lineofpoint is {Count: > 0})
                {
                    // With three points, queue member 1 waits at index 2, member 3 at index 0, and
                    // member 4 clamps from -1 to index 0.
                    int value = Lineofpoint.Count - i;
                    // Queue member i waits at point Count-i, counting back from the point nearest
                    // the slot. Anyone beyond the first point shares that first point.
                    int waitIndex = Mathf.Clamp(value, 0, Lineofpoint.Count - 1);
                    waitTrans = Lineofpoint[waitIndex];
                }

                // A destroyed waiting point is logged and that character is left where it is for
                // this frame.
                if (!waitTrans)
                {
                    Debug.LogError($"{OwnerFurniture.furniture.name} 交互点没有排队点", this);
                    continue;
                }
                toPos = waitTrans.position;
                CurrentCharacter[i].character.SetPosition(Vector3.MoveTowards(currentPos, toPos, deltaTime * moveSpeed));

                toDir = toPos - currentPos;
				if (toDir != Vector3.zero)
				{
					if (CurrentCharacter[i].CustonData.y != 2)
					{
						// When the animation state machine is used, the wait animation is not
						// played directly; the controller is ticked below instead.
						if(!UseAnimationState)
						{
                            CurrentCharacter[i].waitAnimation.Play(CurrentCharacter[i].character);
                        }
						CurrentCharacter[i].CustonData.y = 2;
						
					}

					CurrentCharacter[i].character.SetRotation(Mathf.Lerp(Quaternion.LookRotation(toDir, Vector3.up).eulerAngles.y,
						CurrentCharacter[i].character.RotationY, deltaTime * moveSpeed));
				}
				else
				{

                    CurrentCharacter[i].character.SetRotation(waitTrans.rotation.eulerAngles.y);
                    if (CurrentCharacter[i].CustonData.y != 1)
					{
                        if (!UseAnimationState)
						{
                            CurrentCharacter[i].waitAnimation.Play(CurrentCharacter[i].character);
                        }
						CurrentCharacter[i].CustonData.y = 1;
					}
				}

                if (UseAnimationState && CurrentCharacter[i].character != null)
                {
                    // The controller is ticked by hand here with both game and unscaled delta
                    // time.
                    CurrentCharacter[i].character.CharacterAnimationController.Update(Module<TimeModule>.Instance.GameDeltaTime, Time.unscaledDeltaTime);
                }

            }
        }

        public void EndInteractive(CharacterHosting character)
		{
            // Returns quietly for a missing hosting, such as when EndInTimeline finds no match.
            if (character == null) return;

            if (character.character == null) return;

            // Payment happens only when the owning furniture resolves and the efficiency-adjusted
            // cost is above zero.
            if (OwnerFurniture != null)
            {
                var cost = finalMoneyCost;
                if (cost > 0)
                {
                    // The character's money is clamped at zero, but the furniture is credited cost
                    // times payFactor whatever the character had: cost 10 against 4 money leaves
                    // 0, and payFactor 1.2 credits 12.
                    character.character.CharacterInfo.Money -= cost;
                    character.character.CharacterInfo.Money = Math.Max(character.character.CharacterInfo.Money, 0);
                    cost = (int) (cost * character.character.CharacterInfo.payFactor.Value);

                    if (useType == MoneyUseType.Sales)
                    {
                        // For sales, the first job slot marked isRegulatorOrSingle is tested; if
                        // it fails the sale-ability check, the credit is cut by a random fraction
                        // up to maxSaleDiscount. Cost 12, max 0.5 and a roll of 0.4 give 12 * 0.8
                        // = 9.6, truncated to 9.
                        var org = (OwnerFurniture?.Owner as Room)?.facility?.organization;
                        JobSlot regulator = org?.JobSlotDict.Values.FirstOrDefault(j => j.isRegulatorOrSingle);
                        if (regulator?.StaffFailDueToLowAbility(StaffAbilityType.SaleAbility) ?? false)
                        {
                            cost = (int) (cost * (1 - Random.value *  Module<CharacterModule>.Instance.OtherStaffSubModule.config.maxSaleDiscount));
                        }
                    }
                    
                    OwnerFurniture.EffectMoney(cost, useType);
                    OnPayMoney?.Invoke(character.character);
                }
            }

			if (interactiveFuncation != null && character.started) //调用完成交互效果
			{
				foreach (var effect in interactiveFuncation)
				{
					// Each completion effect runs in its own try block, so one throwing effect is
					// logged without stopping the rest or the cleanup below.
					try
					{
						if (effect != null)
						{
							effect.owner = this;
							effect.Invoke(character.character);
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}

                }
			}

			if (endInteractiveFuncation != null && character.started) //交互执行完毕调用
            {
				foreach (CharacterEventEffect effect in endInteractiveFuncation)
				{
					//需要考虑交互过程中角色被销毁情况
                    if (CurrentCharacter.Contains(character) && effect != null)
                    {
                        effect.owner = this;
                        effect.Invoke(character.character);
                    }
				}
			}

            // The result report and the character's end event run only when the onEndUse
            // UnityEvent exists.
            if (onEndUse != null)
            {
                onEndUse.Invoke();
                Module<InteractiveModule>.Instance.ReportInteractiveResult(character.node, this);
                character.character.OnEndInteractive?.Invoke(this);
            }

            onEndUseWithParameter?.Invoke(this);
            onEndInteract?.Invoke(character.character);

            #region 第一位变化需要广播状态

            character.CustonData.x = 2; //离开

            // Only the active user releases inUse and clears its curSlot; a queued character
            // leaving keeps curSlot as set in StartInteractive.
            if (CurrentCharacter.Count > 0 && character == CurrentCharacter[0] && inUse)
            {
                inUse = false;
                character.curSlot = null;
            }

            #endregion

            // Hides whichever icon was created last, regardless of which character is ending.
            if (sceneIcon != null) sceneIcon.Hide();

			CurrentCharacter.Remove(character);
		}

		/// <summary>
		/// Flags every hosting to leave and clears their curSlot, but only the active user triggers
		/// the end events and end effects; no money is charged and no completion effects run. The
		/// list and Progress are then reset.
		/// </summary>
		public void EndAllInteractive()
		{
			if (CurrentCharacter == null) return;
			
			foreach (var character in CurrentCharacter)
			{
				character.CustonData.x = 2;

				if (CurrentCharacter[0] == character && inUse)
				{
					inUse = false;
					
					if (onEndUse != null)
					{
						onEndUse.Invoke();
						Module<InteractiveModule>.Instance.ReportInteractiveResult(character.node, this);
						character.character.OnEndInteractive?.Invoke(this);
					}

					onEndUseWithParameter?.Invoke(this);
					onEndInteract?.Invoke(character.character);
					if (endInteractiveFuncation != null)
					{
						foreach (CharacterEventEffect effect in endInteractiveFuncation)
						{
							if (effect != null)
							{
								effect.Invoke(CurrentCharacter[0].character);
							}
						}
					}
				}

				character.curSlot = null;
			}

			CurrentCharacter.Clear();
			Progress = 0f;
		}

        /// <summary>
        /// Allowed when the slot still exists and either has room or NoUpperLimit is set; the
        /// builder, when given, only collects a readable reason.
        /// </summary>
        public bool CheckCanInteractive(InteractiveNodeBehaviour entity, string ToDoEnter, StringBuilder sb)
        {
	        if (sb != null)
	        {
		        sb.Append("交互槽位");
		        if (isDestory)
		        {
			        sb.Append("已移除");
		        }
		        if (isFull)
		        {
			        sb.AppendLine("满了");
			        sb.AppendLine($"交互者: {entity.CharacterEntity?.Id} {entity.CharacterEntity?.Name}");
					if (entity.CharacterEntity != null && CurrentCharacter.FindIndex(t => t.character == entity.CharacterEntity) >= 0)
					{
						sb.AppendLine($"自身存在于交互点中");
					}

					if (CurrentCharacter.Count > 0)
					{
						sb.Append(string.Join(",", CurrentCharacter.Select(t => t.character?.Name)));
					}
		        }
	        }
	        return (!isDestory && (!isFull || NoUpperLimit));
        }

		/// <summary>
		/// An infinite hosting never reaches the UseTime completion check, so it stays until
		/// EndInteractive is called.
		/// </summary>
		public CharacterHosting StartInteract(InteractiveNodeBehaviour entity, string ToDoEnter, bool infiniteInteractive)
        {
			var CharacterHosting = new CharacterHosting(entity.Entity, entity);

			CharacterHosting.infiniteTime = infiniteInteractive;

			StartInteractive(CharacterHosting);
            return CharacterHosting;
        }

		private void OnDestroy()
		{
			//触发强制交互行为
			if (onDestorySlot != null&&CurrentCharacter!=null)
			{
				foreach (var character in CurrentCharacter.ToArray())
				{
					character.character.AddBehaviourGroup(onDestorySlot);
				}
			}

			EndAllInteractive();
			// Set last so CheckCanInteractive rejects this slot from now on.
			isDestory = true;
		}

		#region TimeLine

        /// <summary>
        /// 开始交互Timeline
        /// </summary>
		public void StartInTimeline(CharacterEntity character)
		{
            // inUse and started are set before StartInteractive, so UpdateInteractive skips the
            // walk-in phase and EndInteractive runs the completion and end effects.
            Progress = 0;
			inUse = true;

            var CharacterHosting = new CharacterHosting(character, null);
            CharacterHosting.started = true;
            StartInteractive(CharacterHosting);

            if (startInteractiveFuncation != null) //调用开始交互效果
            {
                foreach (var effect in startInteractiveFuncation)
                {
                    if (effect != null)
                    {
                        effect.Invoke(character);
                    }
                }
            }

        }

        /// <summary>
        /// 更新交互Timeline
        /// </summary>
        public void UpdateInTimeline(ActorFinder.ActorCharacterAgent actorCharacterAgent, float deltaTime)
        {
            // Progress advances by the timeline's delta with no service speed factor; only a path
            // changes the agent here.
            Progress += deltaTime;

            if (path != null && path.points.Count > 0)
            {
                // 计算角色朝向
                Vector3 curAgentPos = actorCharacterAgent.AgentTransform.GetPosition(); 

                var agentPos = actorCharacterAgent.position;
                Vector3 toPointPos = transform.TransformPoint(path.GetPointInPaths(Progress / UseTime));
                float toAngleY = Quaternion.LookRotation(toPointPos - actorCharacterAgent.position, Vector3.up).eulerAngles.y;

                // A Lerp with t = 1 returns toPointPos, so the offset is the world vector from the
                // agent transform to the path point, with the target yaw packed into w.
                Vector3 curAgentOffset = Vector3.Lerp(agentPos, toPointPos, 1) - curAgentPos;

                actorCharacterAgent.Offset = new Vector4(curAgentOffset.x, curAgentOffset.y, curAgentOffset.z, toAngleY);
            }

        }

        public void EndInTimeline(CharacterEntity character)
		{
            // Looks up the hosting for this entity; with no match the null hosting makes
            // EndInteractive return.
            EndInteractive(CurrentCharacter.FirstOrDefault(h=>h.character==character));
        }

		#endregion

		bool IInteractable.AllowInfiniteInteractive => AllowInfiniteInteractive;

        public void ThirdPersonInteractive(CharacterEntity currentCharacter)
        {
            
        }

		/// <summary>
        /// 是否被移除(依赖交互总线)
        /// </summary>
		public bool IsDestroy { get; }

        public bool NoUpperLimit;

        private bool isDestory;

		public Vector3 GetPosition()
        {
            // A destroyed component compares false, giving zero instead of reading its transform.
            if (!this) return Vector3.zero;
            return transform.position;
        }

        public void ChangeSlotType(InteractiveSlotSelector newType)
        {
	        // Moves this slot between SlotDic lists keyed by type id; the old id must already be a
	        // key, since the indexer throws otherwise.
	        if(Type.InteractiveSlotTypeID == newType.InteractiveSlotTypeID) return;
	        Module<MapModule>.Instance.MapFurnitureSubModule.SlotDic[Type.InteractiveSlotTypeID].Remove(this);
	        Type = newType;
	        if (!Module<MapModule>.Instance.MapFurnitureSubModule.SlotDic.TryGetValue(newType.InteractiveSlotTypeID,
		            out var list))
	        {
		        Module<MapModule>.Instance.MapFurnitureSubModule.SlotDic[newType.InteractiveSlotTypeID] = 
			        list = new List<InteractiveSlot>();
	        }
	        list.Add(this);
            //只有改变类型后，去更新房间家具的cache
            if (OwnerFurniture is {Owner: Room room})
                room.OnFurnitureListChanged?.Invoke();
        }
	}
}
