using System;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// Marks a field kept only so that older saves can still be read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LegacyArchiveDataAttribute : Attribute
    {
    }
}
