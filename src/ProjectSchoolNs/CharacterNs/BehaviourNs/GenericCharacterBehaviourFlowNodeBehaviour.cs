/*
 * The abstract base for flow nodes that run over several frames through the WaitingStart,
 * Underway, Pause and End states. Update drives the states: a waiting node starts, a paused node
 * resumes, and an underway node then runs OnUpdate in the same call. Subclasses finish by calling
 * End and pick the next node by setting OutPutNodeName, which Start clears. The virtual On hooks
 * are the extension points. Time values follow the node's time mode.
 */
using BehaviourNs;
using CharacterBehaviour;
using Sirenix.Serialization;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// 时间流节点
    /// </summary>
    public abstract class GenericCharacterBehaviourFlowNodeBehaviour<TNode> :
        GeneraicCharacterBehaviourNodeBehaviour<TNode>
        , ICharacterBehaviorFlowNodeBehaviour where TNode : AbstractCharacterBehaviourNode
    {
        /// <summary>
        /// 当前节点状态
        /// </summary>
        protected NodeBehaviourState state = NodeBehaviourState.WaitingStart;

        /// <summary>
        /// 当前节点状态
        /// </summary>
        public NodeBehaviourState State => state;

        /// <summary>
        /// 返回结果的输出节点key
        /// </summary>
        public string OutPutNodeName { get; protected set; }

        public float DeltaTime
        {
            get
            {
                // Any time mode outside the two named values gives a delta of 0, while CurrentTime
                // below falls back to scaled Time.time.
                return this.Node.timeMode switch
                {
                    AbstractCharacterBehaviourNode.TimeMode.scaledtime => this.CharacterBehaviourGraphBehaviour
                        .DeltaTime,
                    AbstractCharacterBehaviourNode.TimeMode.unscaledTime => this.CharacterBehaviourGraphBehaviour.
                        UnscaleDeltaTime,
                    _ => 0f,
                };
            }
        }

        public float CurrentTime
        {
            get
            {
                return this.Node.timeMode switch
                {
                    AbstractCharacterBehaviourNode.TimeMode.scaledtime => Time.time,
                    AbstractCharacterBehaviourNode.TimeMode.unscaledTime => Time.unscaledTime,
                    _ => Time.time,
                };
            }
        }

        /// <summary>
        /// Makes a deep copy through Odin's SerializationUtility.CreateCopy. It returns null for a
        /// null template or when the copy is not a T.
        /// </summary>
        public T CopyObject<T>(T template) where T : class
        {
            if (template == null)
            {
                return null;
            }

            return SerializationUtility.CreateCopy(template) as T;
        }

        public void ResetState()
        {
            state = NodeBehaviourState.WaitingStart;
        }

        public void Init()
        {
            OnInit();
        }

        public string GetState()
        {
            return OnGetState();
        }

        public void Update()
        {
            // These are three separate ifs, not else-ifs. On the first Update, Start moves the
            // node to Underway and OnUpdate also runs. A node that ends itself inside OnStart
            // skips OnUpdate.
            if (state == NodeBehaviourState.WaitingStart)
            {
                Start();
            }

            if (state == NodeBehaviourState.Pause)
            {
                Resume();
            }

            if (state == NodeBehaviourState.Underway)
            {
                OnUpdate();
            }
        }

        public void Pause()
        {
            // Only an underway node can pause; calls made in any other state are ignored.
            if (state != NodeBehaviourState.Underway)
            {
                return;
            }

            state = NodeBehaviourState.Pause;
            OnPause();
        }

        public void Break()
        {
            //非进行中不允许中断
            if (state != NodeBehaviourState.Underway && state != NodeBehaviourState.Pause)
            {
                return;
            }

            End();
        }

        protected void Start()
        {
            if (state != NodeBehaviourState.WaitingStart)
            {
                return;
            }

            state = NodeBehaviourState.Underway;
            // This is cleared on every start, so a run that ends without setting a port name has
            // no next node, and GetNextNodeBehaviour returns null.
            OutPutNodeName = null;
            OnStart();
        }

        public void Resume()
        {
            // There is no state check here, so a direct call moves any state to Underway and runs
            // OnResume.
            state = NodeBehaviourState.Underway;
            OnResume();
        }


        protected void End()
        {
            // This is what CharacterSubBehaviour watches to advance; the state stays End until
            // ResetState.
            state = NodeBehaviourState.End;
            OnEnd();
        }

        public void Release()
        {
            OnRelease();
        }

        #region API

        /// <summary>
        /// 该名称的端口是否有连线
        /// </summary>
        protected bool IsConnected(string portName)
        {
            // An unknown port name counts as unconnected.
            var port = Node.GetPort(portName);
            return port != null && port.IsConnected;
        }

        protected ICharacterSubBehaviour TryGetSubBehavior(string portName)
        {
            // The flow node behind the named output port is wrapped in a new
            // CharacterSubBehaviour, and its constructor resets that node to waiting. Null means
            // no flow node behaviour is connected.
            var node = this.GetOutputNodeBehaviour<ICharacterBehaviorFlowNodeBehaviour>(portName);
            if (node != null)
            {
                return new CharacterSubBehaviour(node);
            }

            return null;
        }

        #endregion

        #region 虚 方法

        protected virtual string OnGetState()
        {
            return "正在思考接下来做什么";
        }

        /// <summary>
        /// 当执行行为之前做初始化
        /// </summary>
        protected virtual void OnInit()
        {
        }

        /// <summary>
        /// 当下一次执行行为的时候做开始操作
        /// </summary>
        protected virtual void OnStart()
        {
        }

        /// <summary>
        /// 当更新该行为
        /// </summary>
        protected virtual void OnUpdate()
        {
        }

        /// <summary>
        /// 暂停
        /// </summary>
        protected virtual void OnPause()
        {
        }

        /// <summary>
        /// 继续
        /// </summary>
        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// 当行为结束
        /// </summary>
        protected virtual void OnEnd()
        {
        }

        /// <summary>
        /// 释放内存
        /// </summary>
        protected virtual void OnRelease()
        {
        }

        #endregion
    }
}
