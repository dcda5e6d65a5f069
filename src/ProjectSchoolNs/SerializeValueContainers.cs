/*
 * Concrete containers for string, bool and int, each of which only tags its entries with the
 * matching SerializeValueType so the dictionary can route them to the right container.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    internal class StringSVC: SerializeValueContainer<string>
    {
        public override SerializeValueType ValueType => SerializeValueType.String;
    }
    
    [Serializable]
    internal class BoolSVC: SerializeValueContainer<bool>
    {
        public override SerializeValueType ValueType => SerializeValueType.Bool;
    }
    
    
    [Serializable]
    internal class IntSVC: SerializeValueContainer<int>
    {
        public override SerializeValueType ValueType => SerializeValueType.Int;
    }
}
