/*
 * Internal serializable containers for unsigned and 64-bit integers, float, and Unity's vector,
 * rect and bounds structs. Each class closes SerializeValueContainer<T> over one type and reports
 * the SerializeValueType tag of the same name, so the tag identifies which T a container holds.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    internal class UintSVC : SerializeValueContainer<uint>
    {
        public override SerializeValueType ValueType => SerializeValueType.Uint;
    }

    [Serializable]
    internal class LongSVC : SerializeValueContainer<long>
    {
        /// <summary>
        /// long and ulong have separate classes and separate tags, which keeps signedness distinct.
        /// </summary>
        public override SerializeValueType ValueType => SerializeValueType.Long;
    }

    [Serializable]
    internal class UlongSVC : SerializeValueContainer<ulong>
    {
        public override SerializeValueType ValueType => SerializeValueType.Ulong;
    }

    [Serializable]
    internal class FloatSVC : SerializeValueContainer<float>
    {
        public override SerializeValueType ValueType => SerializeValueType.Float;
    }

    [Serializable]
    internal class Vector2SVC : SerializeValueContainer<Vector2>
    {
        /// <summary>
        /// Float and integer variants of vectors, rects and bounds each get their own container and
        /// tag, so a Vector2 and a Vector2Int are never interchangeable.
        /// </summary>
        public override SerializeValueType ValueType => SerializeValueType.Vector2;
    }

    [Serializable]
    internal class Vector2IntSVC : SerializeValueContainer<Vector2Int>
    {
        public override SerializeValueType ValueType => SerializeValueType.Vector2Int;
    }

    [Serializable]
    internal class Vector3SVC : SerializeValueContainer<Vector3>
    {
        public override SerializeValueType ValueType => SerializeValueType.Vector3;
    }

    [Serializable]
    internal class Vector3IntSVC : SerializeValueContainer<Vector3Int>
    {
        public override SerializeValueType ValueType => SerializeValueType.Vector3Int;
    }

    [Serializable]
    internal class Vector4SVC : SerializeValueContainer<Vector4>
    {
        public override SerializeValueType ValueType => SerializeValueType.Vector4;
    }

    [Serializable]
    internal class RectSVC : SerializeValueContainer<Rect>
    {
        public override SerializeValueType ValueType => SerializeValueType.Rect;
    }

    [Serializable]
    internal class RectIntSVC : SerializeValueContainer<RectInt>
    {
        public override SerializeValueType ValueType => SerializeValueType.RectInt;
    }

    /// <summary>
    /// Bounds holds a float center and size, while BoundsInt holds an integer position and size;
    /// each maps to its own tag.
    /// </summary>
    [Serializable]
    internal class BoundsSVC : SerializeValueContainer<Bounds>
    {
        public override SerializeValueType ValueType => SerializeValueType.Bounds;
    }

    [Serializable]
    internal class BoundsIntSVC : SerializeValueContainer<BoundsInt>
    {
        public override SerializeValueType ValueType => SerializeValueType.BoundsInt;
    }
}
