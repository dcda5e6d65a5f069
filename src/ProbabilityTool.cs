/*
 * Draws a random index or item by weight. GetCurOne over a float list does the draw, and every
 * other method turns its items into weights through a selector, hands them to it, and maps the
 * index back to an item. Weights below zero count as zero. When no weight is positive the result
 * is -1 or the default value.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 按权重随机抽取。权重为负的按 0 计；全部为 0 时抽不到（下标 -1、内容为默认值）
/// </summary>
public static class ProbabilityTool
{
    /// <summary>
    /// 按权重抽一个下标，如 [1, 3] 抽到 1 的概率为 3/4
    /// </summary>
    public static int GetCurOne(IList<float> weights)
    {
        if (weights == null)
        {
            return -1;
        }

        float total = 0;
        for (int i = 0; i < weights.Count; i++)
        {
            // Negative weights are clamped to zero so they neither add to nor take from the total.
            total += Math.Max(0, weights[i]);
        }

        // This catches an empty list as well as one whose weights are all zero or negative.
        if (total <= 0)
        {
            return -1;
        }

        // Unity's float Range can return total itself, which no weight catches. The loop then
        // falls through and the last positive index is returned.
        var roll = UnityEngine.Random.Range(0f, total);
        int last = -1;
        // Example: weights [1, 3] give total 4 and roll 2.5. Index 0 fails 2.5 < 1 and leaves roll
        // at 1.5, then index 1 is returned because 1.5 < 3.
        for (int i = 0; i < weights.Count; i++)
        {
            var weight = Math.Max(0, weights[i]);
            if (weight <= 0)
            {
                continue;
            }

            last = i;
            if (roll < weight)
            {
                return i;
            }

            roll -= weight;
        }

        return last;
    }

    /// <summary>
    /// 按 getP 给出的权重抽一个下标
    /// </summary>
    public static int GetCurOneIndex<T>(this IEnumerable<T> items, Func<T, float> getP)
    {
        if (items == null)
        {
            return -1;
        }

        var weights = new List<float>();
        foreach (var item in items)
        {
            // getP runs once per item in enumeration order, so weight i belongs to item i.
            weights.Add(getP(item));
        }

        return GetCurOne(weights);
    }

    /// <summary>
    /// 按 getP 给出的权重抽一个元素
    /// </summary>
    public static T GetCurOne<T>(this IEnumerable<T> items, Func<T, float> getP)
    {
        if (items == null)
        {
            return default;
        }

        // Copying first means items are enumerated only once, and the drawn index points into the
        // same sequence that was weighed.
        var list = new List<T>(items);
        var index = GetCurOneIndex(list, getP);
        return index < 0 ? default : list[index];
    }

    /// <summary>
    /// (内容, 权重) 列表中抽一个内容
    /// </summary>
    public static T ProbabilityRandom<T>(List<(T, float)> items)
    {
        return GetCurOne(items, t => t.Item2).Item1;
    }

    /// <summary>
    /// (权重, 内容) 列表中抽一个下标，空时为 -1
    /// </summary>
    public static int ProbabilityRandom<T>(List<(float, T)> items)
    {
        return GetCurOneIndex(items, t => t.Item1);
    }

    /// <summary>
    /// (权重, 内容) 列表中抽一个内容
    /// </summary>
    public static T ProbabilityRandomGetElement<T>(List<(float, T)> items)
    {
        return GetCurOne(items, t => t.Item1).Item2;
    }

    public static T ProbabilityRandomGetElement<T>(IEnumerable<ProbabilityItem<T>> items)
    {
        return GetCurOne(items, t => t.Probability).Value;
    }

    /// <summary>
    /// 随机池中抽一个内容
    /// </summary>
    public static T GetRandomOne<T>(this IEnumerable<RandomListItem<T>> pool)
    {
        return GetCurOne(pool, t => t.chance).item;
    }

    /// <summary>
    /// 随机池中抽一个下标
    /// </summary>
    public static int GetRandomIndex<T>(IEnumerable<RandomListItem<T>> pool)
    {
        return GetCurOneIndex(pool, t => t.chance);
    }
}
