/*
 * Base class for subgraph input and output nodes, plus the entry point that expands the subgraph
 * nodes in a graph.
 */
using ProjectSchoolNs.CharacterNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using UnityEngine;
using XNode;
using Sirenix.OdinInspector;
using System.Linq;

namespace ProjectSchoolNs.Subgraph
{
    internal static class SubgraphExtensions
    {
        public static void ProcessSubgraphs(this NodeGraph graph)
        {
            SubgraphNode.subgraphCount = 0;
            // ToArray takes a snapshot of the nodes before expansion appends copies to
            // graph.nodes, and resetting the counter restarts the position offsets.
            var subgraphNodes = graph.nodes.TryCast<SubgraphNode>().ToArray();
            foreach (var subgraphNode in subgraphNodes)
            {
                subgraphNode.RuntimeProcess();
            }
        }
    }
	public abstract class SubgraphPortNode : PoolResetNode
	{
		public abstract NodePort.IO direction{get;}
		public abstract string[] portNames{get;protected set;}
		[ContextMenu("RESET")]
		protected void _Reset()
		{
			ClearDynamicPorts();
			portNames = null;
		}

	}
}
