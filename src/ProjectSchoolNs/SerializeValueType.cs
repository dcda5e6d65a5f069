/*
 * Kinds of value a serialized field can hold, from primitives to Unity vector, rect and bounds
 * types, numbered by order, so String is 0 and BoundsInt is 15.
 */
using JetBrains.Annotations;
using ModFrameworkNs.Publish;
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 数据序列化类
    /// </summary>
    public enum SerializeValueType
    {
        String,
        Bool,
        Int,
        Uint,
        Long,
        Ulong,
        Float,
        Vector2,
        Vector2Int,
        Vector3,
        Vector3Int,
        Vector4,
        Rect,
        RectInt,
        Bounds,
        BoundsInt,
    }
}
