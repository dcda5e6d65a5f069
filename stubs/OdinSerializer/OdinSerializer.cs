// Stand-in for the open-source Odin Serializer: the OdinSerializer namespace (its files import it and use only the Sirenix.Serialization members).
using System;

namespace OdinSerializer
{
    /// <summary>Makes the serializer keep a member that Unity would not.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute { }
}
