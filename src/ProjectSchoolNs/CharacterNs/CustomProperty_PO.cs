/*
 * Serializable saved custom property, made of its property type and string data.
 */
using System;
using Newtonsoft.Json;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public struct CustomProperty_PO
    {
        public CharacterCustomPropertyType PropertyType;
        public string Data;
    }
}
