using XNode;

namespace MathfGraph
{
    public class DisplayValue : Node
    {
        [System.Serializable]
        public class Anything
        {
        }
        
        [Input]
        public Anything input;
        
        /// <summary>
        /// Get the connected port primary value
        /// </summary>
        public object GetValue()
        {
            return GetInputValue<object>("input", null);
        }
    }
}
