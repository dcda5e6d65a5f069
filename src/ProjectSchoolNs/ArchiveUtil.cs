/*
 * Extension methods that copy Vector2, Vector3 and their integer forms into flat number lists and
 * read them back, starting at a given offset. Each method switches on how many slots remain after
 * the offset and copies only as many components as fit, so a short list is filled or read in part
 * rather than indexed past its end. The Fill methods write into the list passed in and return that
 * same list for chaining. The To methods build a fresh vector and leave any component without a
 * slot at zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    public static class ArchiveUtil
    {
        /// <summary>
        /// With offset 1 and a list of 3 floats, two slots remain, so only x and y are written, to
        /// indices 1 and 2, and z is dropped. When offset is equal to or past Count, nothing is
        /// written.
        /// </summary>
        public static IList<float> FillVector3(this IList<float> array, Vector3 vector3, int offset = 0)
        {
            switch (array.Count - offset)
            {
                case >= 3:
                    array[offset] = vector3.x;
                    array[offset + 1] = vector3.y;
                    array[offset + 2] = vector3.z;
                    break;
                case >= 2:
                    array[offset] = vector3.x;
                    array[offset + 1] = vector3.y;
                    break;
                case >= 1:
                    array[offset] = vector3.x;
                    break;
            }

            return array;
        }
        

        /// <summary>
        /// Reads up to three components. For example, a 2-element list at offset 0 yields (a[0],
        /// a[1], 0), and elements past offset + 2 are ignored.
        /// </summary>
        public static Vector3 ToVector3(this IList<float> array, int offset = 0)
        {
            var vector3 = new Vector3();
            switch (array.Count - offset)
            {
                case >= 3:
                    vector3.x = array[offset];
                    vector3.y = array[offset + 1];
                    vector3.z = array[offset + 2];
                    break;
                case >= 2:
                    vector3.x = array[offset];
                    vector3.y = array[offset + 1];
                    break;
                case >= 1:
                    vector3.x = array[offset];
                    break;
            }

            return vector3;
        }
        
        /// <summary>
        /// Integer twin of FillVector3, with the same partial-copy rule.
        /// </summary>
        public static IList<int> FillVector3Int(this IList<int> array, Vector3Int vector, int offset = 0)
        {
            switch (array.Count - offset)
            {
                case >= 3:
                    array[offset] = vector.x;
                    array[offset + 1] = vector.y;
                    array[offset + 2] = vector.z;
                    break;
                case >= 2:
                    array[offset] = vector.x;
                    array[offset + 1] = vector.y;
                    break;
                case >= 1:
                    array[offset] = vector.x;
                    break;
            }

            return array;
        }
        

        /// <summary>
        /// Integer twin of ToVector3: components with no slot stay 0.
        /// </summary>
        public static Vector3Int ToVector3Int(this IList<int> array, int offset = 0)
        {
            var vector3Int = new Vector3Int();
            switch (array.Count - offset)
            {
                case >= 3:
                    vector3Int.x = array[offset];
                    vector3Int.y = array[offset + 1];
                    vector3Int.z = array[offset + 2];
                    break;
                case >= 2:
                    vector3Int.x = array[offset];
                    vector3Int.y = array[offset + 1];
                    break;
                case >= 1:
                    vector3Int.x = array[offset];
                    break;
            }

            return vector3Int;
        }

        
        
        /// <summary>
        /// Two-component form, where a single remaining slot receives only x.
        /// </summary>
        public static IList<float> FillVector2(this IList<float> array, Vector2 vector, int offset = 0)
        {
            switch (array.Count - offset)
            {
                case >= 2:
                    array[offset] = vector.x;
                    array[offset + 1] = vector.y;
                    break;
                case >= 1:
                    array[offset] = vector.x;
                    break;
            }

            return array;
        }
        

        /// <summary>
        /// Reads x and y where slots remain, and any missing component stays zero.
        /// </summary>
        public static Vector2 ToVector2(this IList<float> array, int offset = 0)
        {
            var vector2 = new Vector3();
            switch (array.Count - offset)
            {
                case >= 2:
                    vector2.x = array[offset];
                    vector2.y = array[offset + 1];
                    break;
                case >= 1:
                    vector2.x = array[offset];
                    break;
            }

            return vector2;
        }
        

        /// <summary>
        /// Integer form of FillVector2, with the same rule.
        /// </summary>
        public static IList<int> FillVector2Int(this IList<int> array, Vector2Int vector, int offset = 0)
        {
            switch (array.Count - offset)
            {
                case >= 2:
                    array[offset] = vector.x;
                    array[offset + 1] = vector.y;
                    break;
                case >= 1:
                    array[offset] = vector.x;
                    break;
            }

            return array;
        }
        

        /// <summary>
        /// Integer form of ToVector2, where missing components stay 0.
        /// </summary>
        public static Vector2Int ToVector2Int(this IList<int> array, int offset = 0)
        {
            var vector2Int = new Vector2Int();
            switch (array.Count - offset)
            {
                case >= 2:
                    vector2Int.x = array[offset];
                    vector2Int.y = array[offset + 1];
                    break;
                case >= 1:
                    vector2Int.x = array[offset];
                    break;
            }

            return vector2Int;
        }
    }
}
