/*
 * Every attribute, even normals and UVs, is kept as a Vector4, so each vertex is five 16-byte
 * fields, 80 bytes; CreateData builds one from its five parts in a single expression.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// GPU 实例化几何的一个顶点：位置、法线、第一套 UV、颜色、第二套 UV（按此顺序上传到顶点缓冲）
    /// </summary>
    [Serializable]
    public struct GEOVertexData
    {
        public Vector4 vertex;
        public Vector4 normal;
        public Vector4 uv0;
        public Vector4 color;
        public Vector4 uv1;

        public static GEOVertexData CreateData(Vector4 vertex, Vector4 normal, Vector4 uv0, Vector4 color, Vector4 uv1)
        {
            return new GEOVertexData
            {
                vertex = vertex,
                normal = normal,
                uv0 = uv0,
                color = color,
                uv1 = uv1,
            };
        }
    }
}
