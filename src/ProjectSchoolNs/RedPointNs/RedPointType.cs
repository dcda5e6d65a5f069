/*
 * Red point kinds starting at 1, so the default value 0 has no named member.
 */
namespace ProjectSchoolNs.RedPointNs
{
    public enum RedPointType
    {
        Number = 1,
        Important = 2,
        Warnning=3,
        Prompt=4,
    }
}
