/*
 * Serializable pair of a staff ability type and its minimum value, read by GetMinAbility.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class StaffAbilityTypeDefinition
    {
        public StaffAbilityType type;
        public float minValue;
    }
}
