/*
 * Holds a staff ability filter, a float requirement, a try-get for the ability type and a
 * filter-registered callback.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs.ListViewNs;

namespace ProjectSchoolNs.UINs
{
    public interface IStaffAbilityFilterManager
    {
        public StaffAbilityFilter filter { get; set; } 
    
        public float abilityRequirement { get; set; } 

        public bool TryGetAbilityType(out StaffAbilityType abilityType);
    
        System.Action<StaffAbilityFilter> onFilterRegistered { get; set; }
    }
}
