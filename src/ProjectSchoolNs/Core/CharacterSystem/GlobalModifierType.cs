/*
 * Global modifier kinds; None is 0 and BuildingTime is 1.
 */
namespace ProjectSchoolNs.Core.CharacterSystem
{
    public enum GlobalModifierType
    {
        None,
        BuildingTime,
    }
}
