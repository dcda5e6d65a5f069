/*
 * The base runtime behaviour for character graph nodes, typed on its node class.
 * InitGraphBehaviourAndNode stores the graph behaviour and the node through as casts, then calls
 * OnInitControllerAndNode once both are set. The entity and graph are read through the stored
 * graph behaviour. Port values go through the overridable OnGetValue, which by default reads the
 * node directly. The memory helpers read and write the graph behaviour's Memory store by key.
 */
using BehaviourNs;
using Zennerix;
using Zennerix.Common;
using Zennerix.CharacterSystem;
using XNode;
using CharacterBehaviour;

/// <summary>
/// 角色节点基础节点行为(被关卡节点继承以方便访问数据)
/// </summary>
namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    public class GeneraicCharacterBehaviourNodeBehaviour<TNode> : ExecutableNodeBehaviour,
        ICharacterBehaviorNodeBehaviour 
        where TNode : AbstractCharacterBehaviourNode
    {
        public ICharacterBehaviourGraphBehaviour CharacterBehaviourGraphBehaviour { get; private set; }

        public CharacterEntity CharacterEntity => CharacterBehaviourGraphBehaviour?.CharacterEntity;

        public CharacterBehaviourGroupV2 Graph => CharacterBehaviourGraphBehaviour?.Graph;

        public TNode Node { get; private set; }

        /// <summary>
        /// This is sealed, so it always returns the stored character graph behaviour rather than
        /// any other graph behaviour.
        /// </summary>
        public sealed override IGraphBehaviour GetGraphBehaviour()
        {
            return CharacterBehaviourGraphBehaviour;
        }

        public override Node GetNode()
        {
            return Node;
        }

        public override void InitGraphBehaviourAndNode(IGraphBehaviour graphBehaviour, Node node)
        {
            // A graph behaviour or node of the wrong type leaves the property null instead of
            // throwing. CharacterEntity and Graph then return null.
            CharacterBehaviourGraphBehaviour = graphBehaviour as ICharacterBehaviourGraphBehaviour;
            Node = node as TNode;
            OnInitControllerAndNode();
        }

        protected virtual void OnInitControllerAndNode()
        {
        }

        public sealed override object GetValue(NodePort nodePort)
        {
            return OnGetValue(nodePort);
        }

        protected virtual object OnGetValue(NodePort nodePort)
        {
            // GetValueIgnoreProxy is used here, unlike the proxy path, so the value is read from
            // the node itself.
            return Node.GetValueIgnoreProxy(nodePort);
        }

        #region API Function

        /// <summary>
        /// Misses give defaultValue: an empty or null key, no Memory store, or the store not
        /// reporting a T for the key.
        /// </summary>
        public T GetMemoryValue<T>(string key, T defaultValue = default)
        {
            //获得值
            if (string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            var dynamicValue = this.CharacterBehaviourGraphBehaviour.Memory;
            if (dynamicValue == null)
            {
                return defaultValue;
            }

            if (!dynamicValue.TryGetPorpertyValue<T>(key, out T t))
            {
                return defaultValue;
            }

            return t;
        }

        public bool TryGetMemoryValue<T>(string key, out T value)
        {
            if (string.IsNullOrEmpty(key))
            {
                value = default;
                return false;
            }

            var memory = this.CharacterBehaviourGraphBehaviour.Memory;
            if (memory == null)
            {
                value = default;
                return false;
            }

            // This looks up the raw entry rather than a typed value. A key that exists but holds
            // another type, or null, still returns true with value set to default. For example, a
            // key holding the int 5 read as string gives true and null.
            if (memory.TryGetValue(key, out var porperty))
            {
                var result = porperty.GetValue() is T t ? t : default;
                value = result;
                return true;
            }

            value = default;
            return false;
        }

        public void SetMemoryValue(string key, object value)
        {
            // Null or empty keys are ignored silently, and a missing Memory store also skips the
            // write.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            var dynamicValue = this.CharacterBehaviourGraphBehaviour.Memory;
            dynamicValue?.SetPorperty(key, value);
        }

        #endregion
    }
}
