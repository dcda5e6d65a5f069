/*
 * Morality levels whose numbers do not follow their order: verygood is 4 while good is 0.
 */
namespace ProjectSchoolNs
{
    public enum MoralityType
    {
        verygood = 4,
        good = 0,
        normal = 1,
        bad = 2,
        verybad = 3,
    }
}
