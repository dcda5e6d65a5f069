namespace FrameworkNs.Serializtion.SVCNs
{
    public static class SVCEx
    {
        /// <summary>
        /// The default value of a value type, boxed: "", false, 0 or 0f.
        /// </summary>
        public static object GetDefaultObjectValue(SVC.ValueType valueType)
        {
            switch (valueType)
            {
                case SVC.ValueType.Bool:
                    return false;
                case SVC.ValueType.Int:
                    return 0;
                case SVC.ValueType.Float:
                    return 0f;
                default:
                    return string.Empty;
            }
        }
    }
}
