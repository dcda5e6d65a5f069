using System;

namespace ProjectSchoolNs.CharacterNs.BehaviourNs
{
    /// <summary>
    /// 标记行为节点中可由端口输入反射赋值的字段；ExcludeFormReflection 为 true 时排除，
    /// UseBool 为 true 时端口按布尔值读取
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InputReflectionValueAttribute : Attribute
    {
        public bool ExcludeFormReflection { get; set; }

        public bool UseBool { get; set; }
    }
}
