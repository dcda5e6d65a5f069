/*
 * GreaterThanOrEquals is an alias with the same value as GreaterThanOrEqual, so both names hit the
 * same switch case.
 */
namespace ProjectSchoolNs
{
    /// <summary>
    /// 数值比较方式（左值 与 右值）
    /// </summary>
    public enum CompareType
    {
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThanOrEquals = GreaterThanOrEqual,
    }
}
