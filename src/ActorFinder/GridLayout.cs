/*
 * Builds and caches local positions, then hands them out by index with a fixed rotation. The
 * positions form either a rectangular grid with optional per-point jitter, or a speech layout that
 * spreads indices outward from a centre column row by row. GetlocalPoint calls GenGrid lazily on
 * the first lookup. Later field changes have no effect until GenGrid runs again.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityExtensions;

namespace ActorFinder
{
    [Serializable]
    public class GridLayout : ActorLayout
    {
        public Vector2Int gridSize;
        public Vector2 interval = Vector2.one;
        public Vector2 offset;
        public Vector3[] temp;
        public float rotation;
        public bool SpeechLayout;
        public int maxCount;
        public Vector2 randomness;
        public void GenGrid()
        {

            if (interval == Vector2.zero)
                interval = Vector2.one;

            if (SpeechLayout)
            {
                maxCount = Mathf.Max(1, maxCount);
                // Speech points are in whole cell units and are not multiplied by interval.
                int range = Mathf.CeilToInt(Mathf.Sqrt(maxCount * 2));
                int mid = range / 2;
                temp = new Vector3[maxCount];
                int i = 0;
                // Captures the loop variable i as the row (x) and writes j as the column (z).
                // Indices at or past maxCount, and columns outside 0..range-1, are dropped.
                void SetPosition(int index, int j)
                {
                    if (j < 0 || j >= range || index >= maxCount)
                        return;
                    temp[index] = new Vector3(i, 0, j);
                }
                // Example with maxCount 5: range is 4 and mid is 2. Row 0 puts index 0 at column
                // 2, indices 1 and 2 at columns 1 and 3, and index 4 at column 0. Row 1 puts index
                // 3 at column 2.
                for (; i < range; i++)
                {
                    int odd = (i + 2) * i;
                    SetPosition(odd, mid);

                    int evenl = odd, evenr = odd + 1;
                    for (int j = 1; j <= mid; j++)
                    {
                        int m = (j + 2 * i) * j;
                        SetPosition(evenl + m, mid - j);
                        SetPosition(evenr + m, mid + j);
                    }
                }
            }
            else
            {
                // The size is clamped only if a dimension is negative. A zero dimension leaves the
                // array empty.
                if (gridSize.x < 0 || gridSize.y < 0)
                    gridSize = new Vector2Int(Mathf.Max(1, gridSize.x), Mathf.Max(1, gridSize.y));
                temp = new Vector3[gridSize.x * gridSize.y];
                for (int i = 0; i < gridSize.x; i++)
                {
                    for (int j = 0; j < gridSize.y; j++)
                    {
                        // Jitter adds up to randomness cells on each axis before scaling. Example:
                        // a 2x2 grid with interval (2,2) and no randomness gives (0,0,0), (0,0,2),
                        // (2,0,0), (2,0,2), stored at index i*gridSize.y+j.
                        temp[i * gridSize.y + j] = new Vector3((i + UnityEngine.Random.value * randomness.x) * interval.x, 0, (j + UnityEngine.Random.value * randomness.y )* interval.y);
                    }
                }

            }

        }
        public override Vector4 GetlocalPoint(int id)
        {
            if (temp == null)
            {
                GenGrid();
            }
            // offset is given in cells. With interval (2,2), an offset of (1,0) moves every point
            // 2 units along -x.
            Vector2 offsetV = offset * interval;
            if (id < 0 || id > temp.Length - 1)
            {
                if (temp.Length != 0)
                {
                    Vector3 point = temp.Last();
                    return Helpers.MergeV3AndFloat(point + new Vector3(-offsetV.x, 0, -offsetV.y), rotation);
                }
                return Helpers.MergeV3AndFloat(Vector3.zero, rotation);
            }
            else
            {
                Vector3 point = temp[id];
                return Helpers.MergeV3AndFloat(point + new Vector3(-offsetV.x, 0, -offsetV.y), rotation);
            }
        }
    }
}
