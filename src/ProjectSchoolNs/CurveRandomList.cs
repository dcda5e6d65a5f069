/*
 * Serializable list of curve and value pairs whose pick weights come from evaluating each curve at
 * a level. The static extension does the work, and the class method only delegates to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 权重随学校发展程度变化的随机池：每项的权重为其曲线在当前等级处的值
    /// </summary>
    [Serializable]
    public class CurveRandomList<T>
    {
        public List<(AnimationCurve, T)> list = new List<(AnimationCurve, T)>();

        public T GetRandomOne(float level)
        {
            return list.GetRandomOne(level);
        }
    }

    public static class CurveRandomListUtility
    {
        /// <summary>
        /// 按各曲线在 level 处的值为权重抽一项，如两项在该等级的权重为 1 和 3，抽到第二项的概率为 3/4
        /// </summary>
        public static T GetRandomOne<T>(this IEnumerable<(AnimationCurve, T)> items, float level)
        {
            // A null curve gets weight 0. The weighted pick itself is done by
            // ProbabilityTool.GetCurOne, and only the value half of the chosen pair is returned.
            return ProbabilityTool.GetCurOne(items, t => t.Item1 != null ? t.Item1.Evaluate(level) : 0f).Item2;
        }
    }
}
