/*
 * Eight staff ability kinds, numbered implicitly from TeachingAbility at 0 to SecurityAbility at
 * 7.
 */
namespace ProjectSchoolNs.CharacterNs
{
    public enum StaffAbilityType
    {
        TeachingAbility,
        ResearchingAbility,
        CultivatingAbility,
        ManagingAbility,
        MedicalAbility,
        CookingAbility,
        SaleAbility,
        SecurityAbility,
    }
}
