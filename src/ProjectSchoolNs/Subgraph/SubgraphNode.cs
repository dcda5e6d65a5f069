/*
 * Embeds another node graph inside a graph, using the referenced graph if one is set and the
 * internal one otherwise. In Expand mode, RuntimeProcess copies the subgraph's nodes into the host
 * graph and rewires their ports to each other. It then splices the host connections on this node
 * through to the copied input and output nodes, and unconnected inputs take their values from the
 * properties dictionary. In StartNew mode, RuntimeProcess does nothing; instead, the subgraph runs
 * as a separate behaviour group on a character when AddBehaviourSubgraph calls AddAsNewBehaviour.
 * After Init, input and output point at the subgraph asset's port nodes, and after Expand they
 * point at the copies.
 */
using BehaviourNs;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.Subgraph;
using Sirenix.Serialization;
using UnityEngine;
using XNode;
using XNodeEditor;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.Subgraph
{
    [NodeWidth(300)]
    public class SubgraphNode : ExecutableNode
    {
        private enum RuntimeMode
        {
            Expand,
            StartNew,
        }
        public class SubgraphNodeBehaviour : GenericExecutableNodeBehaviour<SubgraphNode>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                // Returning the behaviour itself lets AddBehaviourSubgraph fetch it through the
                // OutputSelf connection.
                if(nodePort.fieldName == nameof(OutputSelf))
                {
                    return this;
                }
                return null;
            }
            public void AddAsNewBehaviour(CharacterEntity character)
            {
                AddAsNewBehaviourFromOperator(this, Node, character);
            }
        }
        public static readonly Color color = new Color(0.7f, 0.25f, 0.25f, 1f);
		[HideInInspector] 
        public bool isReference = true;
        public NodeGraph referencedSubgraph;
        public NodeGraph internalSubgraph;

        
        [SerializeField]
        private RuntimeMode runtimeMode;
        private bool isStartNew => runtimeMode == RuntimeMode.StartNew;
        public NodeGraph subgraph
        {
            get
            {
                // Unity's object truth test treats unassigned or destroyed graphs as absent.
                if (referencedSubgraph) return referencedSubgraph;
                if (internalSubgraph) return internalSubgraph;
                return null;
            }
        }
        internal SubgraphInputNode input
        {
            get; private set;
        }
        internal SubgraphOutputNode output
        {
            get; private set;
        }
        
        [SerializeField]
        [HideInNodeUI]
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        
        public SubgraphNode OutputSelf;
        private bool isBehaviour => graph is CharacterBehaviour.CharacterBehaviourGroupV2;
        protected override void Init()
        {
            var subgraph = this.subgraph;
            if (!subgraph)
            {
                input = null;
                output = null;
                return;
            }
            // These refer to the nodes in the subgraph asset; Expand later replaces them with the
            // copies.
            input = subgraph.nodes.FirstT<SubgraphInputNode>();
            output = subgraph.nodes.FirstT<SubgraphOutputNode>();
        }
        /// <summary>
        /// Counts expansions since ProcessSubgraphs last reset it, and Expand uses it to offset the
        /// positions of copied nodes.
        /// </summary>
        public static int subgraphCount;

		public void RuntimeProcess()
        {
            if (!subgraph)
            {
                Debug.LogError(graph.name + " 没有subgraph");
                return;
            }
            switch (runtimeMode)
            {
                case RuntimeMode.Expand:
                    subgraphCount++;
                    Expand();
                    break;
                case RuntimeMode.StartNew:
                    break;
            }
        }
        private void Expand()
        {
            var subgraph = this.subgraph;

            // When this node is the host's root, the host's root ID is rebased by the host's node
            // count, which is taken before the copies are appended. For example, with 5 host nodes
            // and a sub root ID of 2, the new ID is 7.
            if (graph is CharacterBehaviour.CharacterBehaviourGroupV2 curInGraph && curInGraph.rootNode == this)
            {
                var subInGraph = subgraph as CharacterBehaviour.CharacterBehaviourGroupV2;
                if (subInGraph.rootNode is AbstractCharacterBehaviourNode)
                {
                    curInGraph.rootNodeID = curInGraph.nodes.Count + subInGraph.rootNodeID;
                }
            }
            // Filtering works on a separate list, so nodes can be removed while the original
            // collection is enumerated. Null nodes are logged and skipped, and mission graphs also
            // drop nodes whose type name starts with OnMission.
            var subgraphNodes = subgraph.nodes.ToList();
            foreach (var subgraphNode in subgraph.nodes)
            {
                if (!subgraphNode)
                {
                    Debug.LogError($"{subgraph.name}中存在空节点");
                    subgraphNodes.Remove(subgraphNode);
                    continue;
                }
                if (graph is Zennerix.MissionSystem.MissionGrph && subgraphNode.GetType().Name.StartsWith("OnMission"))
                {
                    subgraphNodes.Remove(subgraphNode);
                    continue;
                }
                
            }
            var copiedNodes = new List<Node>();
            foreach (var subgraphNode in subgraphNodes)
            {
                Node.graphHotfix = graph;
                var node = Object.Instantiate(subgraphNode);
                node.name = subgraphNode.name;
                node.graph = graph;
                graph.nodes.Add(node);
                copiedNodes.Add(node);
                // Each expansion shifts its copies down by a further 1000, for example by 2000
                // during the second expansion, which keeps separate expansions apart.
                node.position.y += 1000 * subgraphCount;
            }

            foreach (var node in copiedNodes)
            {
                foreach (var port in node.Ports)
                {
                    // Redirect is given both the original list and the copy list, so connections
                    // to original subgraph nodes can move onto the matching copies.
                    port.Redirect(subgraphNodes, copiedNodes);
                }
            }

            input = copiedNodes.FirstT<SubgraphInputNode>();
            output = copiedNodes.FirstT<SubgraphOutputNode>();

            ExpandPorts(input);
            ExpandPorts(output);
            
            // Mission graphs remove this node after splicing and expand any nested subgraph nodes
            // among the copies right away.
            if (graph is Zennerix.MissionSystem.MissionGrph)
            {
                graph.RemoveNode(this);
                foreach (var node in copiedNodes)
                {
                    if (node is SubgraphNode subgraphNode)
                    {
                        subgraphNode.RuntimeProcess();
                    }
                }
            }
        }

        /// <summary>
        /// Dynamic ports are paired with portNames by index, so both must be in the same order and
        /// there must be at least as many names as ports.
        /// </summary>
        private void ExpandPorts(SubgraphPortNode spn)
        {
            if (!spn) return;
            var input = spn as SubgraphInputNode;
            int portIndex = 0;
            foreach (var port in spn.DynamicPorts)
            {
                var portName = spn.portNames[portIndex++];
                if (port.IsConnected)
                {
                    var connectTo = port.Connection;
                    // output
                    if (ports.TryGetValue(portName, out var portOutput) && portOutput.IsConnected)
                    {
                        var innerConns = port.GetConnections();
                        foreach (var c in innerConns)
                        {
                            port.Disconnect(c);
                        }
                        var conns = portOutput.GetConnections();
                        foreach (var p in conns)
                        {
                            p.Disconnect(portOutput);
                            foreach (var c in innerConns)
                            {
                                p.Connect(c);
                            }
                        }
                    }
                    else
                    {
                        // Otherwise, the input node serves this node's stored property value, or
                        // nothing, since AddProperty ignores null. On the output node, the inner
                        // connection is dropped.
                        if (input)
                        {
                            input.AddProperty(port.fieldName, properties.TryGet(portName));
                        }
                        else
                        {
                            port.Disconnect(connectTo);
                        }
                    }
                }
            }
        }
        protected override object OnGetValue(NodePort port)
        {
            if(port.fieldName == nameof(OutputSelf))
            {
                return this;
            }
            return null;
        }
        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new SubgraphNodeBehaviour();
        }
        private static void AddAsNewBehaviourFromOperator(INodeOperator nodeOperator, SubgraphNode node, CharacterEntity character)
        {
            var graph = node.subgraph as CharacterBehaviour.CharacterBehaviourGroupV2;
            // A unique behaviour already present on the character is not added a second time.
            var behaviourId = graph.Id;
            if (Module<CharacterModule>.Instance.CharacterBehaviourSubModule.IsUniqueBehaviour(behaviourId))
            {
                if (character.characterBehaviourGroup.Any(b => b.Id == behaviourId)) return;
            }
            var subgraphNodeBehaviour = character.AddBehaviourGroupById(behaviourId);
            var behaviour = BehaviourNs.BehaviourUtility.FindNodeBehaviour<SubgraphInputNode.SubgraphInputNodeBehaviour>(subgraphNodeBehaviour);
            if (behaviour != null)
            {
                // input
                int inputIndex = 0;
                // Inputs are paired with portNames by index. Each named port on this node supplies
                // the operator's input value, with the stored property as a fallback, and the
                // value is stored under the input node's port field name.
                foreach (var port in behaviour.Node.DynamicOutputs)
                {
                    var portName = behaviour.Node.portNames[inputIndex++];
                    if (node.ports.TryGetValue(portName, out var value))
                    {
                        var targetValue = nodeOperator.GetInputValue(portName, node.properties.TryGet(portName));
                        behaviour.AddProperty(port.fieldName, targetValue);
                    }
                }
            }
        }
	}
}
