/*
 * Static helpers for Unity objects and small math. They cover destroy wrappers that skip null or
 * destroyed objects through Unity's bool conversion, checks on direct children, and component-wise
 * builders that pack Vector4 values such as a position plus a scale. There are also list and array
 * conversions. The methods share no state and each can be called on its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 通用小工具：销毁物体、向量拼接与逐分量运算、数组转换
/// </summary>
public static class Helpers
{
    /// <summary>
    /// 销毁物体；null（或已销毁）时什么也不做
    /// </summary>
    public static void DestroySelf(this Object obj)
    {
        // Unity's bool conversion is false both for null and for an object already destroyed, so
        // Destroy is never called on either here.
        if (obj)
        {
            Object.Destroy(obj);
        }
    }

    /// <summary>
    /// 销毁全部子物体，自身保留
    /// </summary>
    public static void DestroyAllChild(this Component root)
    {
        if (root)
        {
            CydaLin.Kit.DestoryAllChild(root.transform);
        }
    }

    /// <summary>
    /// Goes through the transform to the Component overload, after the same null or destroyed
    /// check.
    /// </summary>
    public static void DestroyAllChild(this GameObject root)
    {
        if (root)
        {
            DestroyAllChild(root.transform);
        }
    }

    /// <summary>
    /// Looks only at direct children and each child's own activeSelf flag, so whether root itself
    /// is active doesn't matter; root must not be null, since its transform is read at once.
    /// </summary>
    public static bool HasAnyActiveChild(Component root)
    {
        var transform = root.transform;
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf)
            {
                return true;
            }
        }
        return false;
    }

    public static bool HasAnyActiveChild(GameObject root) => HasAnyActiveChild(root.transform);

    /// <summary>
    /// 逐分量相乘
    /// </summary>
    public static Vector3 mulVector3(this Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public static Vector3Int Abs(Vector3Int v) => new Vector3Int(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

    /// <summary>
    /// 地面平面上的向量：x 对 x，y 对 z
    /// </summary>
    public static Vector3 V2ToV3(Vector2 v) => new Vector3(v.x, 0, v.y);

    /// <summary>
    /// Steps current toward target by at most maxDelta and never overshoots. With current 0, target
    /// 10 and maxDelta 3 it returns 3. With current 9 the gap of 1 is within 3, so it returns
    /// exactly 10.
    /// </summary>
    public static double MoveTowards(double current, double target, double maxDelta)
    {
        if (Math.Abs(target - current) <= maxDelta)
        {
            return target;
        }
        return current + Math.Sign(target - current) * maxDelta;
    }

    /// <summary>
    /// xyz 取向量，w 取 w，如 (1,2,3) 与 0.5 得 (1,2,3,0.5)
    /// </summary>
    public static Vector4 MergeV3AndFloat(this Vector3 v, float w) => new Vector4(v.x, v.y, v.z, w);

    /// <summary>
    /// 拼成 Vector4 后再加上 offset
    /// </summary>
    /// <summary>
    /// 格子坐标拼成 Vector4，w 缺省为 1（实例缩放）
    /// </summary>
    public static Vector4 MergeV3AndFloat(this Vector3Int v, float w = 1) => new Vector4(v.x, v.y, v.z, w);

    /// <summary>
    /// Example: (1,2,3) with w 0.5 and offset (0,0,1,1) gives (1,2,4,1.5).
    /// </summary>
    public static Vector4 MergeV3AndFloat(this Vector3 v, float w, Vector4 offset) => new Vector4(v.x, v.y, v.z, w) + offset;

    /// <summary>
    /// v3 加上 v4 的 xyz
    /// </summary>
    public static Vector3 MergeV3V4ToV3(Vector3 v3, Vector4 v4) => new Vector3(v3.x + v4.x, v3.y + v4.y, v3.z + v4.z);

    /// <summary>
    /// A plain component-wise sum, so the order of the three arguments doesn't change the result.
    /// </summary>
    public static Vector4 MergeV4(Vector4 a, Vector4 b, Vector4 c) => a + b + c;

    /// <summary>
    /// 颜色与 Vector4 逐分量相乘
    /// </summary>
    public static Vector4 MulColorV4(Color color, Vector4 v) => new Vector4(color.r * v.x, color.g * v.y, color.b * v.z, color.a * v.w);

    /// <summary>
    /// Overwrites every existing slot with value; the count never changes, so an empty list is left
    /// as it is.
    /// </summary>
    public static void InitValue<T>(IList<T> list, T value)
    {
        for (int i = 0; i < list.Count; i++)
        {
            list[i] = value;
        }
    }

    /// <summary>
    /// 第一个满足条件的下标，没有时为 -1
    /// </summary>
    public static int FindIndex<T>(IReadOnlyList<T> list, Predicate<T> match)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // Stops at the first match, so later items are never tested.
            if (match(list[i]))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 逐项转换成新数组；null 得空数组
    /// </summary>
    public static TTo[] ConvertTo<TFrom, TTo>(this IReadOnlyList<TFrom> source, Func<TFrom, TTo> convert)
    {
        if (source == null)
        {
            return Array.Empty<TTo>();
        }
        // The result has exactly source.Count entries, converted in index order.
        var result = new TTo[source.Count];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = convert(source[i]);
        }
        return result;
    }

    /// <summary>
    /// Pairs are converted in the dictionary's own enumeration order; unlike ConvertTo, dict must
    /// not be null.
    /// </summary>
    public static List<TTo> ConvertToValueList<TKey, TValue, TTo>(IDictionary<TKey, TValue> dict, Func<KeyValuePair<TKey, TValue>, TTo> convert)
    {
        var result = new List<TTo>(dict.Count);
        foreach (var pair in dict)
        {
            result.Add(convert(pair));
        }
        return result;
    }
}
