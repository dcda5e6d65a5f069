/*
 * Finds a free axis-aligned rectangle of a requested size among an area's occupied cells,
 * preferring spots near a given point. The level-specific overload collects the cells on one
 * height that have no ground furniture and marks them in a bit grid over their bounding box. It
 * then tests candidate corners in order of distance and returns the first rectangle whose cells
 * are all free. The other overload tries each distinct height in the area and also reports the
 * level that succeeded.
 */
using System.Collections;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using static Zennerix.Map.Block;

public static class EmptySpaceFinder
{
    public static bool FindEmptyPlace(Area area, Vector2Int spaceSize, int level, Vector3Int nearPoint,
        out RectInt rectInt)
    {

        rectInt = new RectInt();
        // With no occupied cells there is nothing to search, so the call fails and leaves rectInt
        // at its default value.
        if (area.Occupy.Count == 0)
        {
            return false;
        }

        Vector2Int min, max;
        List<Vector2Int> points = new List<Vector2Int>();
        min = new Vector2Int(area.Occupy[0].x, area.Occupy[0].z);
        max = new Vector2Int(area.Occupy[0].x, area.Occupy[0].z);
        foreach (var point in area.Occupy)
        {
            if (point.y == level && Module<MapModule>.Instance.GetFurniture(point,FurnitureSlot.ground)==null)
            {
                Vector2Int cell = new Vector2Int(point.x, point.z);
                min = Vector2Int.Min(min, cell);
                max = Vector2Int.Max(max, cell);
                points.Add(new Vector2Int(point.x, point.z));
            }
        }

        // The bounds are inclusive, so one is added to each axis: min (2,3) and max (5,4) give a 4
        // by 2 grid.
        var size = max - min + Vector2Int.one;
        if (size.x<spaceSize.x|| size.y < spaceSize.y)
        {
            return false;
        }

        var freeCells = new System.Collections.BitArray(size.x * size.y);
        foreach (var point in points)
        {
            var p = new Vector2Int(point.x - min.x, point.y - min.y);
            // The grid is stored row-major, so cell (x,y) relative to min sits at bit x + y *
            // width.
            freeCells[p.x + p.y * size.x] = true;
        }
        // The target is shifted by half the requested size using integer division: nearPoint
        // (10,_,4) with size (3,2) gives (11,5).
        var sortCenter = new Vector2Int(nearPoint.x, nearPoint.z) + spaceSize / 2;
        points.Sort((left, right) => Vector2.Distance(left, sortCenter).CompareTo(Vector2.Distance(right, sortCenter)));
        foreach (var point in points)
        {
            var f = point;
            var t = point - min;
            // Skips corners whose rectangle would run past the grid's max edge, which keeps every
            // index below inside the grid.
            var spaceToMax = max - point + Vector2Int.one;
            if (spaceToMax.x < spaceSize.x || spaceToMax.y < spaceSize.y)
            {
                continue;
            }

            bool found = true;
            for (int i = 0; i < spaceSize.x; i++)
            {
                for (int j = 0; j < spaceSize.y; j++)
                {
                    if (freeCells[t.x + i + ((t.y + j) * size.x)] == false)
                    {
                        found = false;
                        break;
                    }
                }
            }
            
            if (found)
            {
                // RectInt max is exclusive, so f + spaceSize yields a rectangle exactly spaceSize
                // wide and high.
                rectInt = new RectInt()
                {
                    min = f,
                    max = f + spaceSize,

                };
                return true;
            }
        }

        return false;
    }
    public static bool FindEmptyPlace(Area area, Vector2Int spaceSize, Vector3Int nearPoint, out RectInt rectInt, out int level)
    {
        rectInt = new RectInt();
        level = 0;
        HashSet<int> hashSet = new HashSet<int>();
        foreach (var point in area.Occupy)
        {
            hashSet.Add(point.y);
        }
        // The first level that fits is returned, following the HashSet's iteration order rather
        // than any sorted order.
        foreach (var h in hashSet)
        {
            if (FindEmptyPlace(area,spaceSize,h,nearPoint, out rectInt))
            {
                level = h;
                return true;
            }
        }
        return false;
    }
}
