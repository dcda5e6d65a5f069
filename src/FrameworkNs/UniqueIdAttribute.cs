using System;

namespace FrameworkNs
{
    /// <summary>
    /// Marks an id field whose value must be unique among the assets of its kind; the editor
    /// tools fill it with a new id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UniqueIdAttribute : Attribute
    {
    }
}
