/*
 * Picks one outgoing mission link at random, weighted by a dynamic list of probability inputs, and
 * reports each branch's share for display. Input "probability i" pairs with output "OutPort i" by
 * index. OnAction reads the current weights through GetRandomGroup, passes them to
 * ProbabilityTool.GetCurOne and fires the port for the chosen index. GetProbability divides one
 * weight by the sum of all weights. It also walks the graph upstream of that weight's input to
 * label the share with the value type of the first GetCharacterData node it finds.
 */
using System.Linq;
using MathfGraph;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class RandomInvokeNode : MissionActionNode
    {
        public static bool IsTesting;

        [XNode.Node.Input(XNode.Node.ShowBackingValue.Unconnected, XNode.Node.ConnectionType.Override,
            XNode.Node.TypeConstraint.None, dynamicPortList = true)]
        public float[] probability;

        public MissionActionLink[] OutPort;

        public int successIndex;

        protected override void OnAction(string port, ref NodeStateType state)
        {
            // Output port names follow "OutPort <i>", so the index chosen for weight i fires the
            // link paired with "probability i".
            var outIndex = ProbabilityTool.GetCurOne(GetRandomGroup());

            TryActionConnectNode("OutPort " + outIndex);
        }

        private float[] GetRandomGroup()
        {
            // Each weight is read from its input, falling back to the stored value, and written
            // back into probability, so the serialized array keeps the last evaluated weights; the
            // returned array is a separate copy.
            var results_probability = new float[probability.Length];
            for (var i = 0; i < probability.Length; i++)
            {
                probability[i] = GetInputValue("probability " + i, probability[i]);
                results_probability[i] = probability[i];
            }

            return results_probability;
        }

        public int GetIndex(XNode.NodePort op)
        {
            // Expects a field name of the form "<name> <index>"; for example, "OutPort 2" gives 2.
            return int.Parse(op.fieldName.Split(' ')[1]);
        }

        public float GetProbability(int index, out string cause)
        {
            cause = null;

            var port = GetInputPort("probability " + index);
            GetCharacterData getCharacterData = null;
            if (port.IsConnected)
            {
                // Breadth-first walk over every node feeding this weight, following each connected
                // input port upstream; only the first GetCharacterData reached is kept.
                var queue = new System.Collections.Generic.Queue<XNode.Node>();
                queue.Enqueue(port.Connection.node);
                while (queue.Count > 0)
                {
                    var node = queue.Dequeue();
                    if (getCharacterData == null && node is GetCharacterData data)
                    {
                        getCharacterData = data;
                    }

                    foreach (var inPort in node.ports.Values)
                    {
                        if (inPort.direction == XNode.NodePort.IO.Input && inPort.IsConnected)
                        {
                            var inNode = inPort.Connection.node;
                            queue.Enqueue(inNode);
                        }
                    }
                }
            }

            IsTesting = false;

            var current = GetInputValue("probability " + index, probability[index]);
            // Example: weights 1, 1 and 2 give a total of 4, so index 2 returns 2 / 4 = 0.5.
            var total = GetRandomGroup().Sum();


            if (getCharacterData != null)
            {
                // The cause is the bracketed value type, e.g. "[" + type + "]", and stays null
                // when no GetCharacterData feeds this weight.
                cause = "[" + getCharacterData.GetValueType() + "]";
            }

            return current / total;
        }
    }
}
