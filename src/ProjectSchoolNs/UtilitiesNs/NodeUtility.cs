/*
 * Extension that reads a value from an XNode input port only when that port exists and is
 * connected.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using XNode;

    public static class NodeUtility
    {
        /// <summary>
        /// Returns false with the fallback when the named port is missing or unconnected; otherwise
        /// it returns true with the port's input value.
        /// </summary>
        public static bool TryGetInputValue<T>(this Node node, string fieldName, T fallback, out T value)
        {
            var port = node.GetPort(fieldName);

            if (port != null && port.IsConnected)
            {
                value = port.GetInputValue<T>();
                return true;
            }
            else
            {
                value = fallback;
                return false;
            }
        }
    }
}
