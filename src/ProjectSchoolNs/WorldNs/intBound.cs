/*
 * A box of grid cells given by a corner and a size whose components may be negative while
 * dragging. NormalizedBound moves the corner to the minimum and makes the size non-negative.
 * ToList relies on it to enumerate cells, while GetCenter works on the raw values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 格子坐标的长方体：起点 pos 和尺寸 size；拖拽时 size 可以为负，NormalizedBound 后为非负
    /// </summary>
    [System.Serializable]
    public struct intBound
    {
        public Vector3Int pos;
        public Vector3Int size;

        public intBound(Vector3Int pos, Vector3Int size)
        {
            this.pos = pos;
            this.size = size;
        }

        /// <summary>
        /// 负的尺寸翻到正向，起点移到最小角，如 pos.x 3、size.x -2 得到 pos.x 1、size.x 2
        /// </summary>
        public static intBound NormalizedBound(intBound bound)
        {
            var result = bound;
            if (result.size.x < 0)
            {
                // Size is negative here, so adding it moves pos to the low corner before the sign
                // is flipped; the y and z axes follow the same steps.
                result.pos.x += result.size.x;
                result.size.x = -result.size.x;
            }

            if (result.size.y < 0)
            {
                result.pos.y += result.size.y;
                result.size.y = -result.size.y;
            }

            if (result.size.z < 0)
            {
                result.pos.z += result.size.z;
                result.size.z = -result.size.z;
            }

            return result;
        }

        /// <summary>
        /// 中心点（格子坐标）
        /// </summary>
        public Vector3 GetCenter()
        {
            // Gives the same point whether or not the bound is normalized: pos.x 3 with size.x -2
            // gives 2, and the normalized pos.x 1 with size.x 2 also gives 2.
            return (Vector3)pos + (Vector3)size * 0.5f;
        }

        /// <summary>
        /// 包含的全部格子（先规范化尺寸）
        /// </summary>
        public void ToList(List<Vector3Int> result)
        {
            // Normalizing first matters because the loops count up to size, so a negative size
            // would otherwise yield no cells.
            var bound = NormalizedBound(this);
            // Cells are appended layer by layer in y, then x, then z. A zero size on any axis adds
            // nothing, and the list passed in is appended to, not cleared.
            for (int y = 0; y < bound.size.y; y++)
            {
                for (int x = 0; x < bound.size.x; x++)
                {
                    for (int z = 0; z < bound.size.z; z++)
                    {
                        result.Add(new Vector3Int(bound.pos.x + x, bound.pos.y + y, bound.pos.z + z));
                    }
                }
            }
        }

        public List<Vector3Int> ToList()
        {
            var result = new List<Vector3Int>();
            ToList(result);
            return result;
        }
    }
}
