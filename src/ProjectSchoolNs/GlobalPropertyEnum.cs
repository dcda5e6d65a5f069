/*
 * Global property identifiers with explicit values; None is the zero default.
 */
namespace ProjectSchoolNs
{
    public enum GlobalPropertyEnum
    {
        None = 0,
        DispatchSpeed = 1,
        StatueAttraction = 2,
    }
}
