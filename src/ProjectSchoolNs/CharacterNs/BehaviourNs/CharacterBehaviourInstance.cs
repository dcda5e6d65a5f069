/*
 * Runs one character behaviour graph for one character at runtime. Init builds a behaviour object
 * for each non-null graph node, sorts them into the resettable, setup and bootable groups, and
 * picks the root and an optional resume node; Release undoes that. Update drives the instance
 * through WaitingStart, Underway, Pause and End. While Underway it steps one current flow node at
 * a time and asks CharacterBehaviorUtility for the successor once that node ends. Start, Pause,
 * Resume and End each raise OnBeforeStateChange before writing the state field, and OnStateChanged
 * after it.
 */
using UnityEngine;
using System;
using XNode;
using System.Collections.Generic;
using BehaviourNs;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Common;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.CharacterNs;
using FMODUnity;
using ProjectSchoolNs.TimeNs;
using CharacterBehaviour;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// Several instances can run the same graph, so Id comes from the graph and is shared between
    /// them, while InstanceId tells the instances apart.
    /// </summary>
    public class CharacterBehaviourInstance : ICharacterBehaviourGraphBehaviour
    {
        private long instanceId;
        public long Id => graph.Id;
        public long InstanceId => instanceId;
        private CharacterBehaviourGroupV2 graph;
        private CharacterEntity entity;

        private BehaviourState behaviourState;

        public BehaviourState State => behaviourState;

        XNode.NodeGraph IGraphBehaviour.Graph => Graph;
        public IReadOnlyList<INodeBehaviour> NodeBehaviours => nodeBehaviours;

        /// <summary>
        /// Filled by Init and used both by GetNodeBehaviour and to find the behaviour of the
        /// graph's root node.
        /// </summary>
        private Dictionary<XNode.Node, INodeBehaviour> nodeBehaviourMap = new(); //node & nodeBehaviour
        /// <summary>
        /// Behaviours in graph node order; null graph slots are skipped, so this can be shorter
        /// than graph.nodes.
        /// </summary>
        private List<INodeBehaviour> nodeBehaviours = new();
        /// <summary>
        /// This list and the next hold subsets of nodeBehaviours, built in Init, so that Reset,
        /// Setup and Shutdown need not type-test every node each time.
        /// </summary>
        private List<IResettableNodeBehaviour> resettableNodeBehaviours = new();
        private List<ICharacterBehaviorSetupFlowNodeBehaviour> characterBehaviorSetupFlowNodeBehaviours = new();

        /// <summary>
        /// Set from the graph on Reset, then changed only through UpdatePriority or the Priority
        /// setter.
        /// </summary>
        private float priority; // 优先级

        public event Action OnBehaviourStart;

        /// <summary>
        /// Created on the first AddTempItem. Items are hidden on Pause, shown again on Resume, and
        /// removed from the bag and destroyed on End.
        /// </summary>
        private HashSet<GameItemInstance> tempItems;

        private ICharacterBehaviorFlowNodeBehaviour rootNodeBehaviour;
        /// <summary>
        /// Set in Init from an OnResumeNode. If the graph holds several, the last one in node order
        /// wins.
        /// </summary>
        private ICharacterBehaviorFlowNodeBehaviour resumeNodeBehaviour;
        /// <summary>
        /// The single flow node being stepped. It is null when there is no root, or once the flow
        /// has run out.
        /// </summary>
        private ICharacterBehaviorFlowNodeBehaviour curNodeBehaviour;
        /// <summary>
        /// TimeModule totalTime at the moment Start ran; Duration is measured from it.
        /// </summary>
        private float startTime;

        /// <summary>
        /// Seeded from the graph's list on every Reset and extended through
        /// AddOverrideAnimationBehaviour.
        /// </summary>
        private List<CharacterAnimationStateWeight> overwrideAnimationState = new();
        public List<CharacterAnimationStateWeight> OverwrideAnimationState => overwrideAnimationState;

        public ICharacterBehaviorFlowNodeBehaviour RootNodeBehaviour => rootNodeBehaviour;
        public ICharacterBehaviorFlowNodeBehaviour CurrentNodeBehaviour => curNodeBehaviour;

        public CharacterEntity CharacterEntity => entity;

        /// <summary>
        /// 父图
        /// </summary>
        public CharacterBehaviourGroupV2 Graph => graph;

        public float Priority
        {
            get => priority;
            set => priority = value;
        }

        private float deltaTime;
        /// <summary>
        /// Written by the caller before UpdatePriority, which scales the time-based priority gain
        /// by it. Nothing in this class advances it.
        /// </summary>
        public float DeltaTime
        {
            get => deltaTime;
            set => deltaTime = value;
        }

        private float unscaleDeltaTime;
        public float UnscaleDeltaTime
        {
            get => unscaleDeltaTime;
            set => unscaleDeltaTime = value;
        }

        // 持续时间
        public float Duration => FrameworkNs.Module<TimeModule>.Instance != null
            ? FrameworkNs.Module<TimeModule>.Instance.totalTime - startTime
            : 0;

        /// <summary>
        /// Per-instance key/value store. It is created once in the constructor and cleared on each
        /// Reset.
        /// </summary>
        public DynamicPorperty Memory { get; } // 记忆

        /// <summary>
        /// When true, Update itself pauses and resumes the behaviour according to the character's
        /// isLogicPause flag.
        /// </summary>
        public bool AutoPause { get; set; } = true;

        /// <summary>
        /// Generates a fresh unique instance id; the second constructor lets a caller supply one.
        /// </summary>
        public CharacterBehaviourInstance(CharacterBehaviourGroupV2 graph) : this(
            Utilities.NewUniqueLongId(), graph)
        {
        }

        public CharacterBehaviourInstance(long instanceId, CharacterBehaviourGroupV2 graph)
        {
            this.instanceId = instanceId;
            this.graph = graph;
            Memory = new DynamicPorperty();
        }

        /// <summary>
        /// Besides storing the entity, it writes it into Memory under "CurrentCharacter" so that
        /// nodes can read it. A null entity clears the field but leaves Memory as it is.
        /// </summary>
        public void SetCharacterEntity(CharacterEntity entity)
        {
            this.entity = entity;
            if (entity == null)
            {
                return;
            }

            CharacterBehaviorUtility.SetMemoryValue(this, "CurrentCharacter", entity);
        }

        
        /// <summary>
        /// Swaps the current node at once. The old node is broken, and the new one is reset and
        /// updated within this same call instead of waiting for the next Update. Passing null
        /// breaks the current node and leaves none, so the next Underway Update ends the behaviour.
        /// </summary>
        public void ForceSetActiveNodeBehaviour(ICharacterBehaviorFlowNodeBehaviour nodeBehaviour)
        {
            if (curNodeBehaviour != nodeBehaviour)
            {
                curNodeBehaviour?.Break();
                curNodeBehaviour = nodeBehaviour;
                curNodeBehaviour?.ResetState();
                curNodeBehaviour?.Update();
            }
        }

        /// <summary>
        /// Returns null for nodes this instance has no behaviour for, such as any node before Init,
        /// after Release, or a node from another graph.
        /// </summary>
        public INodeBehaviour GetNodeBehaviour(Node node)
        {
            if (nodeBehaviourMap.TryGetValue(node, out var nodeBehaviour))
            {
                return nodeBehaviour;
            }

            return null;
        }

        /// <summary>
        /// Calls Setup on each setup-flow node behaviour in graph order; Shutdown below does the
        /// reverse call on the same list.
        /// </summary>
        public void Setup()
        {
            var count = characterBehaviorSetupFlowNodeBehaviours.Count;
            for (int i = 0; i < count; i++)
            {
                characterBehaviorSetupFlowNodeBehaviours[i].Setup();
            }
        }

        public void Shutdown()
        {
            var count = characterBehaviorSetupFlowNodeBehaviours.Count;
            for (int i = 0; i < count; i++)
            {
                characterBehaviorSetupFlowNodeBehaviours[i].Shutdown();
            }
            
        }
        /// <summary>
        /// Returns the instance to WaitingStart so that the next Update starts it again from the
        /// root, with the graph's starting priority and animation overrides.
        /// </summary>
        public void Reset()
        {
            // All event subscribers are dropped here, so listeners must subscribe again after
            // every Reset.
            OnBehaviourFinish = null;
            OnBehaviourStart = null;
            OnStateChanged = null;
            OnBeforeStateChange   = null;
            Priority = Graph.priority;
            behaviourState = BehaviourState.WaitingStart;
            Memory.Clear();
            tempItems?.Clear();

            // Rewinds to the root without breaking whatever node was current.
            curNodeBehaviour = rootNodeBehaviour;
            curNodeBehaviour?.ResetState();

            overwrideAnimationState.Clear();

            if (Graph.OverwrideAnimationState.IsNotNullOrEmpty())
            {
                overwrideAnimationState.AddRange(Graph.OverwrideAnimationState);
            }

            var count = resettableNodeBehaviours.Count;
            for (int i = 0; i < count; i++)
            {
                // Each reset is isolated, so one node that throws is logged and the remaining
                // nodes still reset.
                try
                {
                    resettableNodeBehaviours[i].Reset();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Example: with priorityAdded 2 and DeltaTime 0.5, priority gains 1 per call and is then
        /// clamped to minmaxpriority, x as the lower bound and y as the upper.
        /// </summary>
        public void UpdatePriority()
        {
            if (Graph.ChangePriorityByTime)
            {
                priority += Graph.priorityAdded * DeltaTime;
                priority = Mathf.Clamp(priority, Graph.minmaxpriority.x, Graph.minmaxpriority.y);
            }

            // Runs after the time-based step, so when both options are on, the curve value for the
            // current Duration replaces it.
            if (Graph.UseDynamicPriority)
            {
                priority = Graph.priorityByDuration.Evaluate(Duration); // 以持续时间为函数衡量优先级
            }
        }

        /// <summary>
        /// Meant to be called every frame. A WaitingStart instance starts and is stepped within the
        /// same call, because the Underway check comes after Start.
        /// </summary>
        public void Update()
        {
            if (behaviourState == BehaviourState.WaitingStart)
            {
                Start();
            }

            // With AutoPause on, a paused instance is resumed first on every call and paused again
            // in the same call if isLogicPause is still set. The pause therefore lasts only as
            // long as that flag stays on.
            if (AutoPause && behaviourState == BehaviourState.Pause)
            {
                Resume();
            }

            if (AutoPause && CharacterEntity.isLogicPause && behaviourState != BehaviourState.Pause)
            {
                Pause();
            }

            if (behaviourState == BehaviourState.Underway) // 执行中
            {
                UpdateNode();
                // UpdateNode leaves the current node null when the flow has run out, and End
                // ignores repeated calls, so ending here as well has no further effect.
                if (CurrentNodeBehaviour == null)
                {
                    End();
                }
            }
        }

        /// <summary>
        /// Breaks the running node, then ends the behaviour, which raises the finish events and
        /// destroys the temporary items.
        /// </summary>
        public void Break() // 打断行为
        {
            if (curNodeBehaviour != null)
            {
                curNodeBehaviour.Break();
            }

            End();
        }

        /// <summary>
        /// The set ignores an item that was already added, so it is destroyed only once on End.
        /// </summary>
        public void AddTempItem(GameItemInstance item)
        {
            if (tempItems == null)
            {
                tempItems = new HashSet<GameItemInstance>();
            }

            tempItems.Add(item);
        }

        /// <summary>
        /// Duplicates are detected with List.Contains, that is, by the element type's equality.
        /// </summary>
        public void AddOverrideAnimationBehaviour(
            CharacterAnimationStateWeight cur)
        {
            if (overwrideAnimationState.Contains(cur))
            {
                return;
            }

            overwrideAnimationState.Add(cur);
        }

        /// <summary>
        /// Acts only on an Underway instance, so pausing a waiting, paused or ended instance does
        /// nothing.
        /// </summary>
        public void Pause() // 暂停行为
        {
            if (behaviourState != BehaviourState.Underway)
            {
                return;
            }

            OnBeforeStateChange?.Invoke(this, this.behaviourState,  BehaviourState.Pause);
            behaviourState = BehaviourState.Pause;
            OnStateChanged?.Invoke(behaviourState);

            // Temporary items are hidden while paused and made visible again by Resume.
            if (tempItems != null)
            {
                foreach (var item in tempItems)
                {
                    item.isVisable = false;
                }
            }

            // When the graph ends on pause, the instance passes through Pause into End within this
            // call, and listeners see both state changes.
            if (graph.EndOnGroupPause)
            {
                Break();
            }
            else
            {
                if (curNodeBehaviour != null)
                {
                    curNodeBehaviour.Pause();
                }
            }
        }

        /// <summary>
        /// Raised by End before OnStateChanged reports the End state.
        /// </summary>
        public event Action OnBehaviourFinish;

        /// <summary>
        /// Receives the instance, the old state and the new state, called while State still holds
        /// the old value.
        /// </summary>
        public event Action<ICharacterBehaviourGraphBehaviour, BehaviourState, BehaviourState> OnBeforeStateChange;
        public event Action<BehaviourState> OnStateChanged;

        /// <summary>
        /// Both node lists are cleared, so Init must run again before the instance is used. The
        /// resettable and setup lists are cleared as well.
        /// </summary>
        public void Release()
        {
            // Only bootable behaviours receive Release, matching the Init call they got when they
            // were created.
            for (int i = 0; i < nodeBehaviours.Count; i++)
            {
                if (nodeBehaviours[i] is IBootableNodeBehaviour bootableNodeBehaviour)
                {
                    bootableNodeBehaviour.Release();
                }
            }

            nodeBehaviours.Clear();
            nodeBehaviourMap.Clear();
            resettableNodeBehaviours.Clear();
            characterBehaviorSetupFlowNodeBehaviours.Clear();
        }

        /// <summary>
        /// Expected to run once before Update. It creates one behaviour per graph node through the
        /// node itself, or through a proxy for nodes that are not IExecutableNode.
        /// </summary>
        public void Init()
        {
            // Reserves room for one entry per graph slot, null slots included.
            nodeBehaviours.ExpansionCapacity(graph.nodes.Count);

            var dicCap = graph.nodes.Count;

            nodeBehaviourMap.EnsureCapacity(dicCap);

            for (int i = 0; i < graph.nodes.Count; i++)
            {
                var node = graph.nodes[i];
                if (node == null)
                {
                    continue;
                }

                var proxyNode = node as IExecutableNode ?? new CharacterBehaviourNodeProxy(node);
                var nodeBehaviour = proxyNode.CreateBehaviour(this);
                // Id is the index in graph.nodes, null slots included. For nodes [A, null, B], A
                // gets 0 and B gets 2.
                nodeBehaviour.Id = i;
                nodeBehaviourMap[node] = nodeBehaviour;
                nodeBehaviours.Add(nodeBehaviour);

                if (nodeBehaviour is IResettableNodeBehaviour resettableNodeBehaviour)
                {
                    resettableNodeBehaviours.Add(resettableNodeBehaviour);
                }

                if (nodeBehaviour is ICharacterBehaviorSetupFlowNodeBehaviour setupFlowNodeBehaviour)
                {
                    characterBehaviorSetupFlowNodeBehaviours.Add(setupFlowNodeBehaviour);
                }

                if (nodeBehaviour is IBootableNodeBehaviour bootableNodeBehaviour)
                {
                    bootableNodeBehaviour.Init();
                }

                // A resume node counts only if its behaviour is a flow node behaviour, since
                // Resume makes it the current node.
                if (node is OnResumeNode && nodeBehaviour is ICharacterBehaviorFlowNodeBehaviour resumeBehaviour)
                {
                    resumeNodeBehaviour = resumeBehaviour;
                }
            }

            // The root is picked only when the graph names one and its behaviour is a flow node;
            // otherwise the root and current node stay as they were.
            if (graph.rootNode != null
                && nodeBehaviourMap.TryGetValue(graph.rootNode, out var rootNodeBehaviour))
            {
                if (rootNodeBehaviour is ICharacterBehaviorFlowNodeBehaviour behaviorFlowNodeBehaviour)
                {
                    this.rootNodeBehaviour = behaviorFlowNodeBehaviour;
                    this.curNodeBehaviour = this.rootNodeBehaviour;
                }
            }
        }
        /// <summary>
        /// Runs only from WaitingStart and records the start time used by Duration. Listeners
        /// receive OnBehaviourStart before OnStateChanged.
        /// </summary>
        void Start()
        {
            if (behaviourState != BehaviourState.WaitingStart)
            {
                return;
            }

            startTime = FrameworkNs.Module<TimeModule>.Instance.totalTime;
	        
            OnBeforeStateChange?.Invoke(this, this.behaviourState,  BehaviourState.Underway);
            behaviourState = BehaviourState.Underway;

            OnBehaviourStart?.Invoke();
            OnStateChanged?.Invoke(behaviourState);
        }

        /// <summary>
        /// Moves a paused instance back to Underway. If the graph has a resume node and it is not
        /// already current, the paused node is broken and the flow restarts from the resume node.
        /// </summary>
        public void Resume() // 继续行为
        {
            if (behaviourState != BehaviourState.Pause)
            {
                return;
            }

            OnBeforeStateChange?.Invoke(this, this.behaviourState,  BehaviourState.Underway);
            behaviourState = BehaviourState.Underway;
            if (curNodeBehaviour != null && this.resumeNodeBehaviour != null && this.curNodeBehaviour != this.resumeNodeBehaviour)
            {
                curNodeBehaviour.Break();
                curNodeBehaviour = this.resumeNodeBehaviour;
                curNodeBehaviour?.ResetState();
            }

            if (tempItems != null)
            {

                foreach (var item in tempItems)
                {
                    item.isVisable = true;
                }
            }
            OnStateChanged?.Invoke(behaviourState);
            
        }

        /// <summary>
        /// Does nothing on repeated calls, so Break, Update and UpdateNode can each reach End
        /// without raising the events twice.
        /// </summary>
        void End()
        {
            if (behaviourState == BehaviourState.End)
            {
                return;
            }

            OnBeforeStateChange?.Invoke(this, this.behaviourState,  BehaviourState.End);
            behaviourState = BehaviourState.End;

            // Each temporary item is removed from the character's bag, detached and destroyed,
            // then the set is emptied.
            if (tempItems != null)
            {
                foreach (var item in tempItems)
                {
                    CharacterEntity.RemoveBagItem(item, false);
                    item.DeattchAll();
                    item.DestroySelf();
                }
                tempItems.Clear();
            }

            OnBehaviourFinish?.Invoke();
            OnStateChanged?.Invoke(behaviourState);
        }

        /// <summary>
        /// Advances the flow by at most one node per call. A node that was already ended on entry
        /// is replaced without being updated. A node that ends during its Update is replaced at
        /// once. The next node is reset but is first updated on the following call.
        /// </summary>
        void UpdateNode()
        {
            if (curNodeBehaviour == null)
            {
                End();
                return;
            }

            // This branch covers a node ended from outside, for example by
            // ForceSetActiveNodeBehaviour or by a node's own state change between frames.
            if (curNodeBehaviour.State == NodeBehaviourState.End)
            {
                // 获得下一个节点 (下个节点可能是 break, 那么无动作)
                var nextNode = CharacterBehaviorUtility.GetNextNodeBehaviour(curNodeBehaviour);
                if (nextNode != null)
                {
                    nextNode.ResetState();
                    curNodeBehaviour = nextNode;
                }
                else
                {
                    End();
                }

                return;
            }

            curNodeBehaviour.Update();

            // The pattern check also guards against curNodeBehaviour being null at this point.
            if (curNodeBehaviour is { State: NodeBehaviourState.End })
            {
                // 获得下一个节点 (下个节点可能是 break, 那么无动作)
                var nextNode = CharacterBehaviorUtility.GetNextNodeBehaviour(curNodeBehaviour);
                if (nextNode != null)
                {
                    nextNode.ResetState();
                    curNodeBehaviour = nextNode;
                }
                else
                {
                    End();
                }
            }
        }

        /// <summary>
        /// Breaks the current node only if it has not already ended, then restarts from the root,
        /// or leaves no current node if there is no root.
        /// </summary>
        public void BackToRoot()
        {
            if (curNodeBehaviour != null && curNodeBehaviour.State != NodeBehaviourState.End)
            {
                curNodeBehaviour.Break();
                curNodeBehaviour = null;
            }

            curNodeBehaviour = rootNodeBehaviour;
            if (curNodeBehaviour != null)
            {
                curNodeBehaviour.ResetState();
            }
        }

        /// <summary>
        /// Shows the graph name, the priority and the name of the current node's graph node.
        /// </summary>
        public override string ToString()
        {
            return $"Character Behavior: {this.graph.name}, {this.priority}, {this.curNodeBehaviour.Node.name}";
        }
    }
}
