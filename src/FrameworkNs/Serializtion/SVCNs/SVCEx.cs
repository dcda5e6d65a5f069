namespace FrameworkNs.Serializtion.SVCNs
{
    public static class SVCEx
    {
        /// <summary>
        /// The default value of a value type, boxed: "", false, 0 or 0f.
        /// </summary>
        public static object GetDefaultObjectValue(SVC.ValueType valueType)
        {
            return SVC.Parse(valueType, null);
        }
    }
}
