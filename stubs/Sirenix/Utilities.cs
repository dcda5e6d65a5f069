// Stand-in for the Odin Inspector add-on: Sirenix.Utilities (the collection and Rect extension methods the files call).
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        /// <summary>Adds every item of range to the set.</summary>
        public static HashSet<T> AddRange<T>(this HashSet<T> hashSet, IEnumerable<T> range)
        {
            foreach (var item in range) hashSet.Add(item);
            return hashSet;
        }
    }

    public static class RectExtensions
    {
        /// <summary>The rect with its left edge moved right by value (the right edge stays).</summary>
        public static Rect AddXMin(this Rect rect, float value)
        {
            rect.xMin += value;
            return rect;
        }

        /// <summary>The rect with its right edge moved left by value.</summary>
        public static Rect SubXMax(this Rect rect, float value)
        {
            rect.xMax -= value;
            return rect;
        }
    }
}
