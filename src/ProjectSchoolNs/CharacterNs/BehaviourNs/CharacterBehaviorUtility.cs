/*
 * Extension helpers for the character graph behaviour and its node behaviours. They look nodes up
 * by index or type in NodeBehaviours and force the active node by index. They follow an output
 * port to the connected node's behaviour and read or write the graph's Memory store by key. They
 * also resolve the character entity, graph, graph behaviour or memory from either an editor node
 * or a runtime node behaviour. Misses are reported as null, -1 or the caller's default value.
 */
using BehaviourNs;
using Zennerix.Common;
using Zennerix.MissionSystem;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    public static class CharacterBehaviorUtility
    {
        /// <summary>
        /// Compares each entry with CurrentNodeBehaviour by reference and returns the first
        /// matching position. For example, list [a, b, c] with b current gives 1. It returns -1
        /// when no node is current or the current one is not in the list.
        /// </summary>
        public static int GetCurrentNodeIndex(
            this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            if (characterBehaviourGraphBehaviour.CurrentNodeBehaviour != null)
            {
                for (int i = 0; i < characterBehaviourGraphBehaviour.NodeBehaviours.Count; i++)
                {
                    if (characterBehaviourGraphBehaviour.NodeBehaviours[i] ==
                        characterBehaviourGraphBehaviour.CurrentNodeBehaviour)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null both when nothing is current and when the current node is not a T.
        /// </summary>
        public static T GetCurrentNode<T>(
            this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour) where T : XNode.Node
        {
            if (characterBehaviourGraphBehaviour.CurrentNodeBehaviour != null)
            {
                if (characterBehaviourGraphBehaviour.CurrentNodeBehaviour.Node is T node)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// 获得节点
        /// </summary>
        public static T GetNode<T>(this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour,
            int index) where T : XNode.Node
        {
            // Gives null when the list is null or empty, or when index is at or past Count. A null
            // entry or a node that is not a T also gives null, through the as cast.
            if (characterBehaviourGraphBehaviour.NodeBehaviours is { Count: > 0 } &&
                index < characterBehaviourGraphBehaviour.NodeBehaviours.Count)
            {
                if (characterBehaviourGraphBehaviour.NodeBehaviours[index] is { } nodeBehaviour)
                {
                    return nodeBehaviour.Node as T;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first node in list order that is a T; any later matches are never reached.
        /// </summary>
        public static T FindNode<T>(
            this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour) where T : XNode.Node
        {
            if (characterBehaviourGraphBehaviour.NodeBehaviours is { Count: > 0 })
            {
                for (int i = 0; i < characterBehaviourGraphBehaviour.NodeBehaviours.Count; i++)
                {
                    if (characterBehaviourGraphBehaviour.NodeBehaviours[i].Node is T node)
                    {
                        return node;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 获得节点
        /// </summary>
        public static T GetNodeBehaviour<T>(this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour,
            int index) where T : class,
            ICharacterBehaviorNodeBehaviour
        {
            // Uses the same bounds rule as GetNode, but casts the behaviour itself rather than its
            // node.
            if (characterBehaviourGraphBehaviour.NodeBehaviours is { Count: > 0 } &&
                index < characterBehaviourGraphBehaviour.NodeBehaviours.Count)
            {
                if (characterBehaviourGraphBehaviour.NodeBehaviours[index] is { } nodeBehaviour)
                {
                    return nodeBehaviour as T;
                }
            }

            return null;
        }

        public static void ForceSetActiveNode(this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour,
            int index)
        {
            // An out-of-range index, or a behaviour that is not a flow node behaviour, results in
            // null being passed to ForceSetActiveNodeBehaviour.
            var nodeBehaviour =
                characterBehaviourGraphBehaviour.GetNodeBehaviour<ICharacterBehaviorFlowNodeBehaviour>(index);
            characterBehaviourGraphBehaviour.ForceSetActiveNodeBehaviour(nodeBehaviour);
        }

        #region 获取行为节点的方法

        /// <summary>
        /// 输出端口连着的节点在同一图行为器中的行为器；未连接或类型不符时为 null
        /// </summary>
        public static T GetOutputNodeBehaviour<T>(this INodeBehaviour nodeBehaviour, string portName) where T : class
        {
            // A null node, an unknown port name or an unconnected port all end in null here.
            var connection = nodeBehaviour.Node?.GetOutputPort(portName)?.Connection;
            if (connection == null)
            {
                return null;
            }

            // The graph behaviour maps the connected XNode node to its runtime behaviour. The
            // result is null without a graph behaviour or when the behaviour is not a T.
            return nodeBehaviour.GraphBehaviour?.GetNodeBehaviour(connection.node) as T;
        }

        public static ICharacterBehaviorFlowNodeBehaviour GetNextNodeBehaviour(
            this ICharacterBehaviorFlowNodeBehaviour characterBehaviorNodeBehaviour)
        {
            // The flow node chooses its exit by naming a port here, and Start clears it. A null or
            // empty name means the chain has no next node.
            string outputPortName = characterBehaviorNodeBehaviour.OutPutNodeName;
            if (string.IsNullOrEmpty(outputPortName))
            {
                return null;
            }

            return characterBehaviorNodeBehaviour.GetOutputNodeBehaviour<ICharacterBehaviorFlowNodeBehaviour>(
                outputPortName);
        }

        #endregion

        #region 数据交互

        public static void SetMemoryValue(this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour,
            string key, object value)
        {
            // Writes straight to Memory with no key check, unlike the readers below, which treat a
            // null or empty key as a miss.
            characterBehaviourGraphBehaviour.Memory.SetPorperty(key, value);
        }

        public static T GetMemoryValue<T>(this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour,
            string key, T defaultValue = default)
        {
            if (string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            // Falls back to defaultValue whenever the store does not report a value of type T for
            // the key.
            if (!characterBehaviourGraphBehaviour.Memory.TryGetPorpertyValue<T>(key, out var result))
            {
                return defaultValue;
            }

            return result;
        }

        public static bool TryGetMemoryValue<T>(this ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour,
            string key, out T result)
        {
            if (string.IsNullOrEmpty(key))
            {
                result = default;
                return false;
            }

            return characterBehaviourGraphBehaviour.Memory.TryGetPorpertyValue<T>(key, out result);
        }

        /// <summary>
        /// Goes through the node-behaviour TryGetMemoryValue below, so a node without a character
        /// graph behaviour also yields defaultValue.
        /// </summary>
        public static T GetMemoryValue<T>(this ICharacterBehaviorNodeBehaviour characterBehaviorNodeBehaviour,
            string key, T defaultValue = default)
        {
            if (!characterBehaviorNodeBehaviour.TryGetMemoryValue<T>(key, out var result))
            {
                return defaultValue;
            }

            return result;
        }

        public static bool TryGetMemoryValue<T>(this ICharacterBehaviorNodeBehaviour characterBehaviorNodeBehaviour,
            string key, out T result)
        {
            if (string.IsNullOrEmpty(key))
            {
                result = default;
                return false;
            }

            var characterBehaviourGraphBehaviour = characterBehaviorNodeBehaviour.CharacterBehaviourGraphBehaviour;
            // A node behaviour that is not attached to a character graph behaviour reports a miss
            // here instead of reaching Memory.
            if (characterBehaviourGraphBehaviour == null)
            {
                result = default;
                return false;
            }

            return characterBehaviourGraphBehaviour.Memory.TryGetPorpertyValue<T>(key, out result);
        }

        #endregion

        /// <summary>
        /// 获取角色实体
        /// </summary>
        /// <param name="nodeOperator">需要获取的对象</param>
        public static Zennerix.CharacterSystem.CharacterEntity GetCharacterEntity(this INodeOperator nodeOperator)
        {
            // All four resolvers share this pattern. An ExecutableNode matches when its graph
            // field is itself a character graph behaviour. A runtime INodeBehaviour matches
            // through its GraphBehaviour. Anything else, including null, falls through to return
            // null.
            switch (nodeOperator)
            {
                case ExecutableNode node when node.graph is ICharacterBehaviourGraphBehaviour cg:
                {
                    return cg.CharacterEntity;
                }
                case INodeBehaviour nodeBehaviour
                    when nodeBehaviour.GraphBehaviour is ICharacterBehaviourGraphBehaviour glb:
                {
                    return glb.CharacterEntity;
                }
            }

            return null;
        }

        public static CharacterBehaviour.CharacterBehaviourGroupV2 GetCharacterBehaviourGraph(
            this INodeOperator nodeOperator)
        {
            switch (nodeOperator)
            {
                case ExecutableNode node when node.graph is ICharacterBehaviourGraphBehaviour cg:
                {
                    return cg.Graph;
                }
                case INodeBehaviour nodeBehaviour
                    when nodeBehaviour.GraphBehaviour is ICharacterBehaviourGraphBehaviour glb:
                {
                    return glb.Graph;
                }
            }

            return null;
        }

        public static ICharacterBehaviourGraphBehaviour GetCharacterBehaviourGraphBehaviour(
            this INodeOperator nodeOperator)
        {
            switch (nodeOperator)
            {
                case ExecutableNode node when node.graph is ICharacterBehaviourGraphBehaviour cg:
                {
                    return cg;
                }
                case INodeBehaviour nodeBehaviour
                    when nodeBehaviour.GraphBehaviour is ICharacterBehaviourGraphBehaviour glb:
                {
                    return glb;
                }
            }

            return null;
        }

        public static DynamicPorperty GetMemory(this INodeOperator nodeOperator)
        {
            switch (nodeOperator)
            {
                case ExecutableNode node when node.graph is ICharacterBehaviourGraphBehaviour cg:
                {
                    return cg.Memory;
                }
                // Only GetMemory also accepts a node whose graph is a MissionGrph, returning that
                // graph's porperty store. The character case is tested first.
                case ExecutableNode node when node.graph is MissionGrph mg:
                {
                    return mg.porperty;
                }
                case INodeBehaviour nodeBehaviour
                    when nodeBehaviour.GraphBehaviour is ICharacterBehaviourGraphBehaviour glb:
                {
                    return glb.Memory;
                }
            }

            return null;
        }
    }
}
