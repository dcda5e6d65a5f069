/*
 * Extension methods used across the program: mapping and filtering sequences, default-returning
 * lookups on dictionaries and lists, conversion of dictionaries to tuple arrays and back, sign and
 * range checks, percent rounding, and small Unity helpers for rect hit tests, rich-text colouring
 * and 24-frames-per-second timeline positions. ConnectednessTools groups integer grid points into
 * islands by breadth-first search: each point found is removed from a set of unvisited points and
 * appended to a growing list, and that list is walked in order to reach further neighbours.
 * FakeRandomRecord keeps a serializable pair of counters whose ratio is the observed rate of true
 * results.
 */
using System.Linq;

namespace Helpers2
{
public static class Extensions
{
    /// <summary>
    /// 性能问题不建议使用, 请使用Forloop
    /// </summary>
	[System.Obsolete("性能问题")]
	public static T2[] ConvertArray<T1, T2>(this System.Collections.Generic.IReadOnlyList<T1> array, System.Func<T1, T2> conv)
	{
		// Allocates the whole array up front and calls conv once per element in index order; an
		// empty list gives an empty array.
		T2[] result = new T2[array.Count];
		for (int i = 0; i < array.Count; i++)
		{
			result[i] = conv(array[i]);
		}
		return result;
	}

    /// <summary>
    /// 性能问题不建议使用, 请使用Forloop
    /// </summary>
	[System.Obsolete("性能问题")]
	public static System.Collections.Generic.IEnumerable<T2> Convert<T1, T2>(this System.Collections.Generic.IEnumerable<T1> origin, System.Func<T1, T2> conv)
	{
		// This is an iterator, so conv runs only as the result is enumerated, and again on every
		// new enumeration.
		foreach (var v in origin)
		{
			yield return conv(v);
		}
	}

    /// <summary>
    /// 性能问题不建议使用, 请使用Forloop, 并且相对于Where, 这里肯定会跳过null的值
    /// </summary>
	[System.Obsolete("性能问题")]
	public static System.Collections.Generic.IEnumerable<T2> TryConvert<T1, T2>(this System.Collections.Generic.IEnumerable<T1> origin, System.Func<T1, T2> conv) where T2 : class
	{
		foreach (var v in origin)
		{
			// Conversion happens first and nulls are dropped afterwards, so conv still sees every
			// input element; the class constraint on T2 is what allows the null comparison.
			T2 convertedValue = conv(v);
			if (convertedValue != null)
				yield return convertedValue;
		}
	}

    /// <summary>
    /// 如果key是null或者不存在这个key就返回value的default
    /// </summary>
    public static TV TryGet<TK, TV>(this System.Collections.Generic.Dictionary<TK, TV> dict, TK key) where TK : class
    {
        // Dictionary throws on a null key, so the null check must come first; the class constraint
        // on TK lets the key be compared with null.
        if (key == null)
            return default(TV);
        // On a missing key, TryGetValue leaves value at default, and that default is returned.
        dict.TryGetValue(key, out TV value);
        return value;
    }

    [System.Obsolete("性能问题")]
    public static V GetOrAddNew<K, V>(this System.Collections.Generic.Dictionary<K, V> dict, K key) where V:new()
    {
        if (!dict.TryGetValue(key, out V value))
        {
            // The new value is stored before returning, so later calls with the same key get the
            // stored entry instead of creating another.
            value = new V();
            dict.Add(key, value);
        }
        return value;
    }

	/// <summary>
	/// Each key/value pair becomes a SerializableTuple through the lambda, and System.Linq's
	/// ToArray gathers them into the array that FromSerializable reads back.
	/// </summary>
	public static FrameworkNs.Serializtion.SerializableTuple<K, V>[] ToSerializable<K, V>(this System.Collections.Generic.Dictionary<K, V> dict)
	{
		return Helpers.ConvertToValueList(dict, v => new FrameworkNs.Serializtion.SerializableTuple<K, V>(v.Key, v.Value)).ToArray();
	}
	public static void FromSerializable<K, V>(this System.Collections.Generic.Dictionary<K, V> dict, FrameworkNs.Serializtion.SerializableTuple<K, V>[] array)
    {
        // A null array leaves the dictionary untouched. Entries are written through the indexer,
        // so existing keys are overwritten, a key repeated in the array keeps its last value, and
        // keys missing from the array stay in the dictionary.
        if (array == null)
            return;
        foreach (var v in array)
        {
            dict[v.item1] = v.item2;
        }
    }

    public static T TryGet<T>(this System.Collections.Generic.IList<T> collection, int index)
    {
        // Indexes that are negative or past the end give default instead of throwing.
        if (index >= 0 && index < collection.Count)
            return collection[index];
        return default;
    }

    public static T Random<T>(this System.Collections.Generic.IList<T> collection)
    {
        if (collection == null || collection.Count == 0)
            return default;
        // The int overload of UnityEngine.Random.Range excludes its maximum, so the index runs
        // from 0 to Count - 1.
        return collection[UnityEngine.Random.Range(0, collection.Count)];
    }

    /// <summary>
    /// 四舍五入后不带%号的100%制数值
    /// </summary>
    public static float PercentNoPersentSign(this float p) => UnityEngine.Mathf.Round(p * 100);

    /// <summary>
    /// 四舍五入后不带%号的100%制数值
    /// </summary>
    public static int PercentNoSignInt(this float p) => UnityEngine.Mathf.RoundToInt(p * 100);

    /// <summary>
    /// The is pattern fails on null and on elements of other types, so both are skipped rather than
    /// throwing as a direct cast would.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<T> TryCast<T>(this System.Collections.IEnumerable collection) where T : class
    {
        foreach (var v in collection)
        {
            if (v is T t) yield return t;
        }
    }

    /// <summary>
    /// TimelineClip start and end are in seconds, so multiplying by 24 gives the frame at 24 frames
    /// per second; for example, 2.5 s becomes frame 60.
    /// </summary>
    public static float StartFrame24(this UnityEngine.Timeline.TimelineClip clip) => (float)clip.start * 24;
    public static float EndFrame24(this UnityEngine.Timeline.TimelineClip clip) => (float)clip.end * 24;
    /// <summary>
    /// Same seconds-to-frames conversion, applied to a track's whole duration.
    /// </summary>
    public static float LengthFrame24(this UnityEngine.Timeline.TrackAsset track) => (float)track.duration * 24;

    /// <summary>
    /// 和UnityEngine.Mathf的值的不同是, 这是闭区间
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsWithinIncluded(this float v, float min, float max) => v >= min & v <= max;
    /// <summary>
    /// 和UnityEngine.Mathf的值的不同是, 这是闭区间
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsWithinIncluded(this int v, int min, int max) => v >= min & v <= max;
    /// <summary>
    /// 和UnityEngine.Mathf的值的不同是, 这是闭区间
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsWithinIncluded(this int v, float min, float max) => v >= min & v <= max;
    /// <summary>
    /// This is a half-open range where min counts but max does not, so 5 with min 0 and max 5 gives
    /// false. The non-short-circuit &amp; evaluates both comparisons but yields the same result as
    /// &amp;&amp;.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool IsWithinEndExcluded(this int v, int min, int max) => v >= min & v < max;

    /// <summary>
    /// Items are removed one at a time, and items not present are passed over because the bool from
    /// Remove is not checked; for a list holding duplicates, each call removes one occurrence.
    /// </summary>
    public static void RemoveRange<T>(this System.Collections.Generic.ICollection<T> collection, System.Collections.Generic.IEnumerable<T> toRemove)
    {
        foreach (var v in toRemove)
        {
            collection.Remove(v);
        }
    }

    /// <summary>
    /// Zero and NaN both fall through to 0, unlike Mathf.Sign, which returns 1 for zero.
    /// </summary>
    public static float Sign(this float f)
    {
        if (f > 0) return 1;
        if (f < 0) return -1;
        return 0;
    }

    public static int SignInt(this float f)
    {
        if (f > 0) return 1;
        if (f < 0) return -1;
        return 0;
    }

    /// <summary>
    /// There is no zero case: true gives 1 and false gives -1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static int Sign(this bool b) => b ? 1 : -1;

    /// <summary>
    /// Returns only the sign character: 3 gives "+", -3 gives "-" and 0 gives an empty string.
    /// </summary>
    public static string SignStr(this int i)
    {
        if (i > 0) return "+";
        if (i < 0) return "-";
        return "";
    }

    /// <summary>
    /// 通过点位置 确认点是否处于rect变换之中
    /// </summary>
    /// <param name="rt"></param>
    /// <param name="point"></param>
    /// <returns></returns>
    public static bool OverlapPoint(this UnityEngine.RectTransform rt, UnityEngine.Vector2 point)
    {
        // The point is taken as world space; InverseTransformPoint moves it into the transform's
        // local space, where rect is defined, so Contains can test it directly.
        point = rt.InverseTransformPoint(point);
        return rt.rect.Contains(point);
    }

    public static string ColorRichText(this string str, UnityEngine.Color color)
    {
        // ToHtmlStringRGB leaves out alpha, so pure red gives "<color=#FF0000>text</color>"
        // whatever the colour's transparency.
        return "<color=#" + UnityEngine.ColorUtility.ToHtmlStringRGB(color) + ">" + str + "</color>";
    }

    /// <summary>
    /// 按照x-y-z逐一操作, 改变输入值并返回
    /// 例子, 把所有分量都接近0则改为0
    /// v.ConvertEachComponent(f => f < 0.01f ? 0 : f);
    /// </summary>
    public static UnityEngine.Vector3 ConvertEachComponent(this UnityEngine.Vector3 v, System.Func<float, float> convert)
    {
        // Vector3 is a struct passed by value, so these writes change only the local copy, and the
        // caller sees the converted vector only through the return value.
        v.x = convert(v.x);
        v.y = convert(v.y);
        v.z = convert(v.z);
        return v;
    }

    public static (K, V)[] ToTuples<K, V>(this System.Collections.Generic.Dictionary<K, V> dict)
    {
        // A null dictionary gives an empty array rather than throwing.
        if (dict == null)
            return System.Array.Empty<(K, V)>();

        (K, V)[] result = new (K, V)[dict.Count];
        // count is the write position, so pairs land in the dictionary's enumeration order.
        int count = 0;
        foreach (var v in dict)
        {
            result[count] = (v.Key, v.Value);
            count++;
        }

        return result;
    }

    /// <summary>
    /// Same as ToTuples but builds SerializableTuple values; unlike ToSerializable, it accepts a
    /// null dictionary.
    /// </summary>
    public static FrameworkNs.Serializtion.SerializableTuple<K, V>[] ToSerializableTuples<K, V>(this System.Collections.Generic.Dictionary<K, V> dict)
    {
        if (dict == null)
            return System.Array.Empty<FrameworkNs.Serializtion.SerializableTuple<K, V>>();

        FrameworkNs.Serializtion.SerializableTuple<K, V>[] result = new FrameworkNs.Serializtion.SerializableTuple<K, V>[dict.Count];
        int count = 0;
        foreach (var v in dict)
        {
            result[count] = new FrameworkNs.Serializtion.SerializableTuple<K, V>(v.Key, v.Value);
            count++;
        }

        return result;
    }
}

public static class ConnectednessTools
{
    /// <summary>
    /// 检查点阵是否是连通的(认为高度完全有差, 只认为差1的方向是连通的)
    /// </summary>
    /// <param name="allPoints"></param>
    /// <returns></returns>
    public static bool CheckConnectedness(this System.Collections.Generic.HashSet<UnityEngine.Vector3Int> allPoints)
    {
        //使用广度搜索(BFS)算法
        System.Collections.Generic.HashSet<UnityEngine.Vector3Int> set = allPoints.ToHashSet();

        // Works on a copy made by ToHashSet, so the caller's set is not changed; zero or one point
        // counts as connected.
        if (set.Count <= 1)
            return true;

        // The list acts as the breadth-first queue: index reads from the front while found
        // neighbours are appended, so the loop ends only when no new point is reached.
        System.Collections.Generic.List<UnityEngine.Vector3Int> pointsOrdered = new System.Collections.Generic.List<UnityEngine.Vector3Int>();

        UnityEngine.Vector3Int first = set.First();
        pointsOrdered.Add(first);
        set.Remove(first);

        //BFS搜索, 每次循环确认左右顺序后的所有邻点, 并把邻点都移动到List中, 直到HashSet全部为0时退出
        for (int index = 0; index < pointsOrdered.Count; index++)
        {
            var pivot = pointsOrdered[index];

            foreach (var v in Zennerix.DirToolKit.SixDir)
            {
                var newPivot = pivot + v;
                // Remove returns true only for a point still unvisited, so it both tests
                // membership and marks the point as visited, and each point is appended once.
                // Which offsets count as neighbours is decided by SixDir.
                if (set.Remove(newPivot))
                {
                    pointsOrdered.Add(newPivot);
                }
            }
        }

        //如果HashSet是空的, 此时说明都走完了, 所有点在同一个岛上
        return set.Count == 0;
    }

    /// <summary>
    /// 检查点阵与指定pivot相连接的点
    /// </summary>
    public static void GetIslandByPivot(this System.Collections.Generic.HashSet<UnityEngine.Vector3Int> points, UnityEngine.Vector3Int pivot, bool useHeight = false)
    {
        // The set is changed in place; if the pivot is not in it, the set is emptied and the
        // method returns.
        if (!points.Remove(pivot))//如果包含的话 移除并返回
        {
            points.Clear();
            return;
        }

        //使用广度搜索(BFS)算法
        System.Collections.Generic.List<UnityEngine.Vector3Int> pointsInIsland = new System.Collections.Generic.List<UnityEngine.Vector3Int>();
        pointsInIsland.Add(pivot);

        //BFS搜索, 每次循环确认左右顺序后的所有邻点, 并把邻点都移动到List中, 直到无法获取到新元素为止
        for (int index = 0; index < pointsInIsland.Count; index++)
        {
            var v3 = pointsInIsland[index];

            // useHeight chooses SixDir instead of FourDir as the neighbour offsets.
            foreach (var dir in useHeight ? Zennerix.DirToolKit.SixDir : Zennerix.DirToolKit.FourDir)
            {
                var newPrefer = v3 + dir;
                if (points.Remove(newPrefer))
                {
                    pointsInIsland.Add(newPrefer);
                }
            }
        }

        // Points still left in the set were never reached, so they are dropped and only the
        // pivot's island is put back; the caller's set ends up holding exactly that island.
        points.Clear();
        FrameworkNs.UtilitiesNs.CollectionUtility.AddRange(points, pointsInIsland);//把岛上所有的点都添加回点阵中
    }

    /// <summary>
    /// 将点阵分割为邻点岛
    /// </summary>
    /// <returns></returns>
    public static System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3Int>> SplitToIslands(this System.Collections.Generic.HashSet<UnityEngine.Vector3Int> points)
    {
        System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3Int>> result = new System.Collections.Generic.List<System.Collections.Generic.List<UnityEngine.Vector3Int>>();

        System.Collections.Generic.Queue<UnityEngine.Vector3Int> poolToProcess = new System.Collections.Generic.Queue<UnityEngine.Vector3Int>();//等待处理列表

        // Consumes the caller's set: every point is removed, and each pass starts a new island
        // from an arbitrary remaining point until the set is empty.
        while (points.Count > 0)//HashSet内数量
        {
            UnityEngine.Vector3Int first = points.First();
            poolToProcess.Enqueue(first);
            points.Remove(first);

            var pointsInIsland = new System.Collections.Generic.List<UnityEngine.Vector3Int>();//下一个岛的列表
            result.Add(pointsInIsland);

            while (poolToProcess.Count > 0)
            {
                var pivot = poolToProcess.Dequeue();
                pointsInIsland.Add(pivot);//添加到列表内

                // ToArray takes a snapshot because removing from a HashSet while enumerating it
                // throws. Every dequeued point scans all remaining points, so the work grows with
                // the number of points times the points still remaining.
                foreach (var v in points.ToArray())
                {
                    var distance = (v - pivot).magnitude;
                    // Vector3Int offsets with magnitude at most 1 differ by exactly 1 along a
                    // single axis, so (1,0,0) joins the island but the diagonal (1,1,0), with
                    // magnitude about 1.41, does not.
                    if (distance <= 1)
                    {
                        poolToProcess.Enqueue(v);
                        points.Remove(v);
                    }
                }
            }
        }

        return result;
    }
}

    /// <summary>
    /// +++++++++++ 开发专用测试API ++++++++++++++++
    /// </summary>
    class NonMainThreadAttribute : System.Attribute { }

// 为了实现结果的确定性, 特别设计的直接生成的随机概率记录, 一个record记录了已经nextBool的次数(每次nextBool都会增加), 还记录了出现为true的次数
[System.Serializable]
public class FakeRandomRecord
{
    /// <summary>
    /// Casting positive first avoids integer division, which would turn 3 of 4 into 0 instead of
    /// 0.75; with total at 0, the float division gives NaN or infinity instead of throwing.
    /// </summary>
    public float frequency => (float)positive / total;//注意这里除法, 必须先强制转换为float相除
    public int total;
    public int positive;
}
}
