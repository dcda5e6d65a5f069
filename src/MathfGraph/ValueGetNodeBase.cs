using XNode;

namespace MathfGraph
{
    /// <summary>
    /// Shared base type for nodes that only supply a value; adds no behaviour of its own.
    /// </summary>
    public class ValueGetNodeBase : Node
    {
        protected override object OnGetValue(NodePort port)
        {
            return base.OnGetValue(port);
        }
    }
}
