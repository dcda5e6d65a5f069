/*
 * Asset holding a grid of ground ids stored row by row in one flat array. InltData sets the size
 * and allocates a zeroed array. SetPixel and GetPixel map x and y to a flat index.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "Create SceneGroundPartData", fileName = "SceneGroundPartData", order = 0)]
    public class SceneGroundPartData: ScriptableObject
    {
        public Vector2Int dataSize;
        public int[] groundData;
        
        public void InltData(Vector2Int size)
        {
            dataSize = size;
            groundData = new int[size.x * size.y];
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetIndex(int x, int y)
        {
            // Row-major index. With dataSize.x 4, cell (1, 2) maps to 2 * 4 + 1 = 9.
            return y * dataSize.x + x;
        }

        public void SetPixel(int posx ,int posy, int id)
        {
            var inx = GetIndex( posx, posy);
            // Only the flat index is checked, so x = 5 with width 4 lands on cell (1, 1) rather
            // than being rejected.
            if (inx < 0 || inx >= groundData.Length)
            {
                return;
            }

            groundData[inx] = id;
        }

        public int GetPixel(int posx, int posy)
        {
            var inx = GetIndex( posx, posy);
            // There is no range check here, so an index outside the array throws
            // IndexOutOfRangeException.
            return groundData[inx];
        }
    }
}
