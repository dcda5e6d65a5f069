/*
 * Currency kinds; Gold is 0 and the default, while None is last at 6.
 */
namespace ProjectSchoolNs.SchoolNs
{
    public enum CurrencyType
    {
        Gold,
        ArtsScore,
        ScienceScore,
        CultureScore,
        SportsScore,
        PTAPoints,
        None,
    }
}
