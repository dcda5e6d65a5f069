/*
 * Marker attribute with no data, placed on behaviour-id parameters such as AddGroup's.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterBehaviourSelecterAttribute : Attribute
    {
    }
}
