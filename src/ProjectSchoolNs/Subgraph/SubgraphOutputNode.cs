/*
 * Exit node of a subgraph. Only one is allowed per graph, its direction is output, it keeps its
 * port names in _ports, and its runtime behaviour is the generic executable one with no extra
 * state.
 */
using BehaviourNs;
using Sirenix.OdinInspector;
using UnityEngine;
using XNode;
using XNodeEditor;
namespace ProjectSchoolNs.Subgraph
{
    [DisallowMultipleNodes(1)]
    public class SubgraphOutputNode : SubgraphPortNode
    {
        public override NodePort.IO direction => NodePort.IO.Output;
		public string[] _ports;
		public override string[] portNames
		{
			get => _ports;
			protected set => _ports = value;
		}

		public override void Initialize()
		{
		}

		protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
		{
			return new GenericExecutableNodeBehaviour<SubgraphOutputNode>();
		}
	}
}
