using System;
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
