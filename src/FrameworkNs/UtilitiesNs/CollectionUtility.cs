using System;
using System.Collections;
using System.Collections.Generic;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Collection helpers, usable as extension methods. The "WithGC" ones enumerate (and may
    /// allocate an enumerator); the others read lists by index when they can.
    /// </summary>
    public static class CollectionUtility
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            switch (source)
            {
                case null:
                    return true;
                case ICollection<T> collection:
                    return collection.Count == 0;
                case IReadOnlyCollection<T> readOnly:
                    return readOnly.Count == 0;
                case ICollection collection:
                    return collection.Count == 0;
            }
            using (var enumerator = source.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return !IsNullOrEmpty(source);
        }

        /// <summary>
        /// Whether the collection is there and holds at least one item.
        /// </summary>
        public static bool HasItem<T>(this ICollection<T> source)
        {
            return source != null && source.Count > 0;
        }

        /// <summary>
        /// The first item of type T, or null.
        /// </summary>
        public static T FirstT<T>(this IEnumerable source) where T : class
        {
            if (source == null)
            {
                return null;
            }
            if (source is IList list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] is T t)
                    {
                        return t;
                    }
                }
                return null;
            }
            return FirstTWithGC<T>(source);
        }

        public static T FirstTWithGC<T>(this IEnumerable source) where T : class
        {
            if (source == null)
            {
                return null;
            }
            foreach (var item in source)
            {
                if (item is T t)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// The items of type T, in order.
        /// </summary>
        public static List<T> FilterCastWithGC<T>(this IEnumerable source)
        {
            var result = new List<T>();
            if (source != null)
            {
                foreach (var item in source)
                {
                    if (item is T t)
                    {
                        result.Add(t);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The item with the largest value (the first of equal ones), or default when empty.
        /// </summary>
        public static T MaxOne<T>(this IEnumerable<T> source, Func<T, float> selector)
        {
            return Best(source, selector, 1);
        }

        public static T MinOne<T>(this IEnumerable<T> source, Func<T, float> selector)
        {
            return Best(source, selector, -1);
        }

        public static T MaxOneWithGC<T>(this IEnumerable<T> source, Func<T, float> selector)
        {
            return MaxOne(source, selector);
        }

        public static T MinOneWithGC<T>(this IEnumerable<T> source, Func<T, float> selector)
        {
            return MinOne(source, selector);
        }

        private static T Best<T>(IEnumerable<T> source, Func<T, float> selector, int sign)
        {
            T best = default;
            if (source != null)
            {
                TryBest(source, selector, sign, ref best);
            }
            return best;
        }

        /// <summary>
        /// Sets best to the first item with the largest value times sign; false (best unchanged) when empty.
        /// </summary>
        private static bool TryBest<T>(IEnumerable<T> source, Func<T, float> selector, int sign, ref T best)
        {
            bool found = false;
            float bestValue = 0f;
            foreach (var item in source)
            {
                float value = selector(item) * sign;
                if (!found || value > bestValue)
                {
                    best = item;
                    bestValue = value;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// The index of the first item that matches, or -1.
        /// </summary>
        public static int FirstIndexOf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The index of the last item that matches, or -1.
        /// </summary>
        public static int LastIndexOf<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The item at index, the index clamped into the list.
        /// </summary>
        public static T GetClamped<T>(this IReadOnlyList<T> list, int index)
        {
            if (list == null || list.Count == 0)
            {
                return default;
            }
            return list[Math.Clamp(index, 0, list.Count - 1)];
        }

        /// <summary>
        /// The item at index when the list has one there.
        /// </summary>
        public static bool TryGetValue<T>(this IReadOnlyList<T> list, int index, out T value)
        {
            if (list != null && index >= 0 && index < list.Count)
            {
                value = list[index];
                return true;
            }
            value = default;
            return false;
        }

        /// <summary>
        /// The item at index, or default when the list has none there.
        /// </summary>
        public static T GetValueSafe<T>(this IReadOnlyList<T> list, int index)
        {
            return TryGetValue(list, index, out var value) ? value : default;
        }

        /// <summary>
        /// The value of key, or default when the dictionary (or key) is null or lacks it.
        /// </summary>
        public static TValue GetValueSafe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return TryGetValueSafe(dictionary, key, out var value) ? value : default;
        }

        /// <summary>
        /// The index of the item with the smallest value (the first of equal ones), the item in
        /// min; -1 and default when the list is empty.
        /// </summary>
        public static int MinIndex<T>(this IReadOnlyList<T> list, out T min, Func<T, float> selector)
        {
            int index = -1;
            float best = 0f;
            min = default;
            for (int i = 0; i < list.Count; i++)
            {
                float value = selector(list[i]);
                if (index < 0 || value < best)
                {
                    index = i;
                    best = value;
                    min = list[i];
                }
            }
            return index;
        }

        /// <summary>
        /// TryGetValue that answers false for a null dictionary or key.
        /// </summary>
        public static bool TryGetValueSafe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, out TValue value)
        {
            if (dictionary == null || key == null)
            {
                value = default;
                return false;
            }
            return dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Raises the list's capacity to at least count; its items are left as they are.
        /// </summary>
        public static void ExpansionCapacity<T>(this List<T> list, int count)
        {
            if (list.Capacity < count)
            {
                list.Capacity = count;
            }
        }

        /// <summary>
        /// Null items add nothing: a table box refreshes once while its style is set, before its first data.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds each value under its key; a later value replaces one with the same key.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TValue> values,
            Func<TValue, TKey> keySelector)
        {
            foreach (var value in values)
            {
                dictionary[keySelector(value)] = value;
            }
        }

        /// <summary>
        /// Shuffles the list in place.
        /// </summary>
        public static void RandomSort<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// A random item, or default when empty.
        /// </summary>
        public static T RandomItem<T>(this IReadOnlyList<T> list)
        {
            return list == null || list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];
        }
        public static bool IsValidIndex<T>(this IReadOnlyList<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count;
        }

        public static bool IsInvalidIndex<T>(this IReadOnlyList<T> list, int index)
        {
            return !IsValidIndex(list, index);
        }

        public static void Swap<T>(this IList<T> list, int i, int j)
        {
            (list[i], list[j]) = (list[j], list[i]);
        }

        /// <summary>
        /// Removes a random item and returns it; default when the list is empty.
        /// </summary>
        public static T RandomRemoveItem<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default;
            }
            int index = UnityEngine.Random.Range(0, list.Count);
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }

        /// <summary>
        /// Adds value to the entry of key, which starts at 0 when missing.
        /// </summary>
        public static void AddValueUnsafe<TKey>(this IDictionary<TKey, int> dictionary, TKey key, int value)
        {
            dictionary.TryGetValue(key, out int current);
            dictionary[key] = current + value;
        }

        /// <summary>
        /// Sets result to the item with the largest value; false (result unchanged) when empty.
        /// </summary>
        public static bool TryFindMaxOne<T>(this IEnumerable<T> source, Func<T, float> selector, ref T result)
        {
            return TryBest(source, selector, 1, ref result);
        }

        /// <summary>
        /// The non-null results of selector, in order.
        /// </summary>
        public static List<TResult> FilterGetWithGC<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
            where TResult : class
        {
            var result = new List<TResult>();
            foreach (var item in source)
            {
                var value = selector(item);
                if (value != null)
                {
                    result.Add(value);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds value (1 by default) to the count kept under key (a missing key counts from 0).
        /// </summary>
        public static void AddValue<TKey>(this Dictionary<TKey, int> dict, TKey key, int value = 1)
        {
            dict.AddValueUnsafe(key, value);
        }
    }
}
