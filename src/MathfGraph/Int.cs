/*
 * Returns the stored value for any requested port; outValue is never written here.
 */
using XNode;

namespace MathfGraph
{
    public class Int : ValueGetNodeBase
    {
        public int value;
        public int outValue;
        protected override object OnGetValue(NodePort port)
        {
            return value;
        }
    }
}
