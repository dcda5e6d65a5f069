using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace FrameworkNs
{
    public static class Extensions
    {
        /// <summary>
        /// Destroys every child object of the transform (at the end of the frame, as Destroy does).
        /// </summary>
        public static void DestroyAllChild(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Puts the transform back at its parent's origin: no offset, no rotation, unit scale.
        /// </summary>
        public static void ResetTRS(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Puts the transform where source is: same world position and rotation, same scale.
        /// </summary>
        public static void CopyTransform(this Transform transform, Transform source)
        {
            transform.SetPositionAndRotation(source.position, source.rotation);
            transform.localScale = source.localScale;
        }

        /// <summary>
        /// The same vector with its y replaced.
        /// </summary>
        public static Vector3 SetY(this Vector3 vector, float y)
        {
            vector.y = y;
            return vector;
        }

        /// <summary>
        /// The nearest whole-number point.
        /// </summary>
        public static Vector3Int ToVector3Int(this Vector3 vector)
        {
            return Vector3Int.RoundToInt(vector);
        }

        /// <summary>
        /// The index of item in the array, or -1.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T item)
        {
            return Array.IndexOf(array, item);
        }

        /// <summary>
        /// The first element that matches, or the default value.
        /// </summary>
        public static T Find<T>(this T[] array, Predicate<T> match)
        {
            return Array.Find(array, match);
        }

        /// <summary>
        /// The index of the first element that matches, or -1.
        /// </summary>
        public static int FindIndex<T>(this T[] array, Predicate<T> match)
        {
            return Array.FindIndex(array, match);
        }

        /// <summary>
        /// A new array holding the same elements.
        /// </summary>
        public static T[] Clone<T>(this T[] array)
        {
            return (T[])array.Clone();
        }

        /// <summary>
        /// The first descendant (depth first, at any depth) named name, or null.
        /// </summary>
        public static Transform DeepFindChild(this Transform transform, string name)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                var found = child.DeepFindChild(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds item unless the list already holds it.
        /// </summary>
        public static void CheckAndAdd<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// The element at index, the index clamped into the list.
        /// </summary>
        public static T ClampIndexGetValue<T>(this IList<T> list, int index)
        {
            return list[Mathf.Clamp(index, 0, list.Count - 1)];
        }

        /// <summary>
        /// The translated text of the key.
        /// </summary>
        public static string GetText(this string key)
        {
            return Framework.I18nMgr.GetText(key);
        }

        /// <summary>
        /// The translated text of the key, formatted with args.
        /// </summary>
        public static string GetFormartText(this string key, params object[] args)
        {
            return Framework.I18nMgr.GetFormartText(key, key, args);
        }

        /// <summary>
        /// The part of the vector along direction.
        /// </summary>
        public static Vector3 ProjectTo(this Vector3 vector, Vector3 direction)
        {
            return Vector3.Project(vector, direction);
        }

        /// <summary>
        /// The length of the path along its corners.
        /// </summary>
        public static float CalculateLength(this NavMeshPath path)
        {
            var corners = path.corners;
            float length = 0f;
            for (int i = 1; i < corners.Length; i++)
            {
                length += Vector3.Distance(corners[i - 1], corners[i]);
            }
            return length;
        }
    }
}
