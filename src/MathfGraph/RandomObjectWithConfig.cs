/*
 * Delegates the whole pick to config.GetRandomOne(); an unassigned config throws
 * NullReferenceException.
 */
using ProjectSchoolNs;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class RandomObjectWithConfig : ValueGetNodeBase
    {
        public RandomObjectConfig config;
        public bool item;

        protected override object OnGetValue(NodePort port)
        {
            return config.GetRandomOne();
        }
    }
}
