/*
 * Entry node of a subgraph, whose output values are read from a dictionary keyed by port field
 * name. A parent SubgraphNode fills it through AddProperty with values for unconnected inputs. At
 * runtime the behaviour copies the node's values on boot, so each running instance holds its own
 * copies. It clears them on reset and accepts more through its own AddProperty.
 */
using System.Collections.Generic;
using Helpers2;
using BehaviourNs;
using Sirenix.OdinInspector;
using XNode;
using XNodeEditor;

namespace ProjectSchoolNs.Subgraph
{
	[DisallowMultipleNodes(1)]
	[NodeWidth(300)]
	public class SubgraphInputNode : SubgraphPortNode
	{
		public class SubgraphInputNodeBehaviour : GenericExecutableNodeBehaviour<SubgraphInputNode>, IResettableNodeBehaviour,
			INodeBehaviour, IBootableNodeBehaviour
		{
			void IBootableNodeBehaviour.Init()
			{
				properties.Clear();
				if(Node.properties.Count <= 0) return;
				// Deep copies made through Odin serialization keep running instances from sharing
				// mutable values with the node asset.
				foreach (var (key, value) in Node.properties)
					properties[key] = Sirenix.Serialization.SerializationUtility.CreateCopy(value);
			}

			void IBootableNodeBehaviour.Release()
			{
			}

			void IResettableNodeBehaviour.Reset()
			{
				properties.Clear();
			}


			public void AddProperty(string key, object value)
			{
				// Null values are ignored and the first value stored for a key wins, so later
				// calls never overwrite it.
				if(value == null) return;
				if(properties.ContainsKey(key)) return;
				properties[key] = value;
			}
			protected override object OnGetValue(NodePort nodePort)
			{
				return properties?.TryGet(nodePort.fieldName);
			}

			private Dictionary<string, object> properties = new Dictionary<string, object>();
		}

		public override NodePort.IO direction => NodePort.IO.Input;

		public string[] _ports;
		public override string[] portNames
		{
			get => _ports;
			protected set => _ports = value;
		}
		public void AddProperty(string key, object value)
		{
			if(value == null) return;
			if(properties.ContainsKey(key)) return;
			properties[key] = value;
		}
		public override void Initialize()
		{
			properties.Clear();

		}
		protected override object OnGetValue(NodePort port)
		{
			return properties?.TryGet(port.fieldName);
		}
		protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
		{
			return new SubgraphInputNodeBehaviour();
		}
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
	}
}
