/*
 * Static helpers for plain arrays: get and set that check bounds, comparison of arrays by element
 * reference, and search and edit operations. The edit helpers take the array by ref and replace
 * the caller's variable with a new array of the new length, so other references to the old array
 * keep its old contents. Clear is the exception, because it zeroes the old array first. Most
 * search and edit helpers copy the array into a List<T> and call its matching method, so they
 * follow List<T> equality and exception rules.
 */
using System;
using System.Collections.Generic;

namespace CydaLin
{
    public static class ArraryToolKit
    {
        /// <summary>
        /// Returns default(T) instead of throwing when arr is null or index falls outside
        /// 0..Length-1; for example, index 3 on a 3-element array gives default.
        /// </summary>
        public static T GetValueSafe<T>(this T[] arr, int index)
        {
            if (arr != null && arr.Length > 0 && index >= 0 && index < arr.Length)
                return arr[index];
            return default;
        }
        /// <summary>
        /// Writes only when index is in range; a null array or an out-of-range index is silently
        /// ignored.
        /// </summary>
        public static void SetValueSafe<T>(this T[] arr, int index, T value)
        {
            if (arr != null && arr.Length > 0 && index >= 0 && index < arr.Length)
                arr[index] = value;
        }
        /// <summary>
        /// array must not be null, because its Length is read before the resize; Array.Resize makes
        /// a copy one slot longer, and item goes in that last slot.
        /// </summary>
        public static void Add<T>(ref T[] array, T item)
        {
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = item;
        }

        /// <summary>
        /// Two nulls are equal, and one null is not. Otherwise the arrays need the same length and
        /// the same object reference in every slot; Equals overrides are never consulted.
        /// </summary>
        public static bool ArrayReferenceEquals<T>(T[] lhs, T[] rhs)
        {
            if (lhs == null || rhs == null)
                return lhs == rhs;
            if (lhs.Length != rhs.Length)
                return false;
            for (var i = 0; i < lhs.Length; i++)
            {
                if (!ReferenceEquals(lhs[i], rhs[i]))
                    return false;
            }

            return true;
        }

        public static void AddRange<T>(ref T[] array, T[] items)
        {
            // A null target is treated as empty, but items itself must not be null.
            if (array == null)
                array = new T[0];

            // offset is the old length, taken before the resize: appending 2 items to a 3-element
            // array writes slots 3 and 4.
            var offset = array.Length;
            Array.Resize(ref array, array.Length + items.Length);
            for (var i = 0; i < items.Length; i++)
            {
                array[offset + i] = items[i];
            }
        }
        /// <summary>
        /// Goes through a non-generic ArrayList, so value types are boxed; index may equal the
        /// length to append, and anything larger throws.
        /// </summary>
        public static void Insert<T>(ref T[] array, int index, T item)
        {
            var al = new System.Collections.ArrayList();
            al.AddRange(array);
            al.Insert(index, item);
            array = (T[])al.ToArray(typeof(T));
        }

        /// <summary>
        /// Removes only the first element equal to item; if none matches, the array is still
        /// replaced by a copy with the same contents.
        /// </summary>
        public static void Remove<T>(ref T[] array, T item)
        {
            var list = new List<T>(array);
            list.Remove(item);
            array = list.ToArray();
        }
        public static List<T> FindAll<T>(T[] array, Predicate<T> match)
        {
            var list = new List<T>(array);
            return list.FindAll(match);
        }
        public static T Find<T>(T[] array, Predicate<T> match)
        {
            var list = new List<T>(array);
            return list.Find(match);
        }
        public static int FindIndex<T>(T[] array, Predicate<T> match)
        {
            var list = new List<T>(array);
            return list.FindIndex(match);
        }
        public static int IndexOf<T>(T[] array, T value)
        {
            var list = new List<T>(array);
            return list.IndexOf(value);
        }
        public static int LastIndexOf<T>(T[] array, T value)
        {
            var list = new List<T>(array);
            return list.LastIndexOf(value);
        }

        public static void RemoveAt<T>(ref T[] array, int index)
        {
            var list = new List<T>(array);
            list.RemoveAt(index);
            array = list.ToArray();
        }
        public static bool Contains<T>(T[] array, T item)
        {
            var list = new List<T>(array);
            return list.Contains(item);
        }
        /// <summary>
        /// Zeroes the old array before shrinking, so any other holder of it sees default values;
        /// the caller's variable ends up as a zero-length array.
        /// </summary>
        public static void Clear<T>(ref T[] array)
        {
            Array.Clear(array, 0, array.Length);
            Array.Resize(ref array, 0);
        }
    }
}
