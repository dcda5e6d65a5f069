using System;
using Sirenix.Serialization;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 通过Sirenix.Serialization序列化
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class OdinSerializeFlagAttribute : Attribute
    {
        
    }

    /// <summary>
    /// 是存档不可忽略序列化的Flag
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class ArchiveSerializeFlagAttribute : Attribute
    {
    }
}
