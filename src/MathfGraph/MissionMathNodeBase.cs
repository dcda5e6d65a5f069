/*
 * Base node type that adds nothing: OnGetValue defers to XNode's Node implementation.
 */
using Zennerix.MissionSystem;
using XNode;

namespace MathfGraph
{
    public class MissionMathNodeBase : Node
    {
        protected override object OnGetValue(NodePort port)
        {
            return base.OnGetValue(port);
        }
    }
}
