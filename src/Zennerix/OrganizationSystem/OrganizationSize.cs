/*
 * Organization sizes ordered from tiny at 0 to large at 4.
 */
using ProjectSchoolNs;

namespace Zennerix.OrganizationSystem
{
    public enum OrganizationSize
    {
        tiny,
        small,
        middle,
        big,
        large
    }
}
