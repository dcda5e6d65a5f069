/*
 * Icon names that are looked up by member name, so renaming a member changes which icon is found.
 */
namespace ProjectSchoolNs
{
    /// <summary>
    /// 系统图标的名字；图标按成员名（nameof）查找
    /// </summary>
    public enum SustemIconIndex
    {
        securityMark,
        cookMark,
        salemark,
        medicalMark,
        manageMark,
    }
}
