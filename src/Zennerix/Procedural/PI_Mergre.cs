/*
 * Concatenates the instance objects and bounds of every InstanceData connected to inputData into
 * this node's data, in the order GetInputValues returns them. A null list on an input is skipped,
 * and each read of outputData reruns the merge.
 */
using UnityEngine;
using XNode;

namespace Zennerix.Procedural {
	[Node.NodeWidth(300)]
	public class PI_Mergre : ProceduralInstanceNodeBase {
		[Input(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)] public ProceduralLink inputData;
		[Output(connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)] public ProceduralLink outputData;
		public override void ProcessData() {
			base.ProcessData();
			var values = GetInputValues<InstanceData>("inputData");
			foreach (var item in values) {
				if (item.InstanceObjects != null) {
					data.InstanceObjects.AddRange(item.InstanceObjects);
				}

				if (item.bounds != null) {
					data.bounds.AddRange(item.bounds);
				}
			}
		}

		protected override object OnGetValue(NodePort port) {
			if (port.fieldName == "outputData") {
				this.ProcessData();
				return data;
			} else {
				return null;
			}
		}

		public override void DrawPreview(Transform transform) {
			
		}
	}
}
