/*
 * Two Compare overloads map a CompareType to the matching operator, one for floats and one for
 * ints; the int overload is also an extension method. Any value outside the listed cases returns
 * false.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 按 CompareType 比较两个数，如 Compare(3, 2, GreaterThan) 为 true
    /// </summary>
    public static class ConditionUtil
    {
        public static bool Compare(float value, float target, CompareType compareType)
        {
            switch (compareType)
            {
                case CompareType.Equal:
                    // Float equality uses Mathf.Approximately, so values that differ only by
                    // rounding still count as Equal.
                    return Mathf.Approximately(value, target);
                case CompareType.NotEqual:
                    return !Mathf.Approximately(value, target);
                case CompareType.GreaterThan:
                    // Ordering comparisons are exact, so GreaterThanOrEqual can be false for two
                    // values that Equal treats as the same.
                    return value > target;
                case CompareType.GreaterThanOrEqual:
                    return value >= target;
                case CompareType.LessThan:
                    return value < target;
                case CompareType.LessThanOrEqual:
                    return value <= target;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The integer version compares exactly, and its this parameter lets it be called as
        /// x.Compare(y, type).
        /// </summary>
        public static bool Compare(this int value, int target, CompareType compareType)
        {
            switch (compareType)
            {
                case CompareType.Equal:
                    return value == target;
                case CompareType.NotEqual:
                    return value != target;
                case CompareType.GreaterThan:
                    return value > target;
                case CompareType.GreaterThanOrEqual:
                    return value >= target;
                case CompareType.LessThan:
                    return value < target;
                case CompareType.LessThanOrEqual:
                    return value <= target;
                default:
                    return false;
            }
        }
    }
}
