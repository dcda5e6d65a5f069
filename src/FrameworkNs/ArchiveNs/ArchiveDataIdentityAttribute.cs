using System;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// The name a data type is stored under. A type may carry several: it is written under the
    /// one with the highest Priority and read from the first one found, highest Priority first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class ArchiveDataIdentityAttribute : Attribute
    {
        public string Identity { get; }
        public int Priority { get; set; }

        public ArchiveDataIdentityAttribute(string identity)
        {
            Identity = identity;
        }
    }
}
