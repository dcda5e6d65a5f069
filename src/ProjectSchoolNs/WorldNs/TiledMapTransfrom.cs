/*
 * Converts between three spaces: the world, a grid whose cells are rotated 45° about Y and stacked
 * in floors, and a local space. Each pair of matrices is built once in the static constructor,
 * which also publishes the floor height to shaders. The helpers either apply a matrix or round its
 * result to integer cells, flooring y so that any height within a floor maps to that floor.
 */
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
public static class TiledMapTransfrom
{
    #region Matrix
    public static Matrix4x4 worldTolocal;
    public static Matrix4x4 localToWorld;
    public static Matrix4x4 worldToGrid;
    public static Matrix4x4 gridToWorld;
    #endregion

    //楼层高度
    public const float FloorHeight = 2.5f;
    //实际楼层高度
    public const float realFloorHeight = 3.535534f;
    //实际楼层高度除2
    public const float realFloorHeightHalf = 1.767767f;

    static TiledMapTransfrom()
    {
        #region Matrix
        
        // Scales x and z by √2, then rotates 45°, so grid (1,0,0) lands at world (1,0,-1) and grid
        // (0,0,1) at (1,0,1); y is scaled by realFloorHeight, which is FloorHeight times √2.
        gridToWorld = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 45f, 0), 
            new Vector3(1.4142135f, realFloorHeight, 1.4142135f));
        
        // Exact inverse of gridToWorld: the x and z scales are equal, so the scale commutes with
        // the Y rotation, and 0.28284273 is 1/realFloorHeight.
        worldToGrid = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, -45f, 0), 
            new Vector3(0.70710677f, 0.28284273f, 0.70710677f));
            
        // Same rotation with a uniform √2 scale, so y is scaled the same as x and z, unlike in
        // gridToWorld.
        localToWorld = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 45f, 0), 
            new Vector3(1.4142135f, 1.4142135f, 1.4142135f));
        
        worldTolocal = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, -45f, 0), 
            new Vector3(0.70710677f, 0.70710677f, 0.70710677f));
        #endregion
        
        // Set once, the first time the class is used.
        Shader.SetGlobalFloat("FloorHeight", FloorHeight);
        Shader.SetGlobalFloat("FloorHeightD1", 0.4f);
    }
    
    public static Vector3 WorldPosToGridPos(Vector3 pos)
    {
        return worldToGrid.MultiplyPoint(pos);
    }

    public static Vector3 WorldPosToLocalPos(Vector3 pos)
    {
        return worldTolocal.MultiplyPoint(pos);
    }

    public static Vector3 GridPosToworldPos(this Vector3 pos)
    {
        return gridToWorld.MultiplyPoint(pos);
    }
    
    public static Vector3 GridPosToworldPos(Vector2Int pos)
    {
        return gridToWorld.MultiplyPoint(new Vector3(pos.x, 0, pos.y));
    }
    
    public static Vector3 GridPosToworldPos(this Vector3Int pos)
    {
        return gridToWorld.MultiplyPoint(new Vector3(pos.x, pos.y, pos.z));
    }
    
    public static Vector3 GridPosToworldPos(int3 pos)
    {
        return gridToWorld.MultiplyPoint(new Vector3(pos.x, pos.y, pos.z));
    }
    
    public static Vector3 GridPosToworldPos(int x,int y,int z)
    {
        return gridToWorld.MultiplyPoint(new Vector3(x, y, z));
    }

    public static Vector2Int WorldPosToGridPosToVector2Int(Vector3 pos)
    {
        Vector3 result = worldToGrid.MultiplyPoint(pos);
        // Drops the height; x and z round to the nearest cell.
        return new Vector2Int(Mathf.RoundToInt(result.x),
            Mathf.RoundToInt(result.z));
    }
    
    //不经过NY层数的改变
    public static Vector3Int WorldPosToGridPosToVector3IntNoNY(Vector3 pos,float yOffset = 0)
    {
        // Heights below zero after the offset are clamped to 0, so the result is never below floor
        // 0.
        pos.y = Mathf.Max(pos.y+yOffset, 0);
        Vector3 result = worldToGrid.MultiplyPoint(pos);
        return new Vector3Int(Mathf.RoundToInt(result.x),
            Mathf.FloorToInt(result.y),
            Mathf.RoundToInt(result.z));
    }
    
    public static int3 WorldPosToGridPosToInt3NoNY(Vector3 pos,float yOffset = 0)
    {
        pos.y = Mathf.Max(pos.y+yOffset, 0);
        Vector3 result = worldToGrid.MultiplyPoint(pos);
        return new int3(Mathf.RoundToInt(result.x),
            Mathf.FloorToInt(result.y),
            Mathf.RoundToInt(result.z));
    }
    
    public static Vector3Int WorldPosToGridPosToVector3Int(this Vector3 pos)
    {
        Vector3 result = worldToGrid.MultiplyPoint(pos);
        return new Vector3Int(Mathf.RoundToInt(result.x),
            Mathf.FloorToInt(result.y),
            Mathf.RoundToInt(result.z));
    }
    
    public static int3 WorldPosToGridPosToInt3(this Vector3 pos)
    {
        Vector3 result = worldToGrid.MultiplyPoint(pos);
        return new int3(Mathf.RoundToInt(result.x),
            Mathf.FloorToInt(result.y),
            Mathf.RoundToInt(result.z));
    }
    
    
    /// <summary>
    /// Takes the ceiling of each axis, then shifts x and z back by half a cell, so grid x 2.3
    /// becomes 2.5; y stays an integer.
    /// </summary>
    public static Vector3 WorldPosToGridPosCenterToVector3Int(Vector3 pos)
    {
        Vector3 result = worldToGrid.MultiplyPoint(pos);
        return new Vector3Int(Mathf.CeilToInt(result.x),
            Mathf.CeilToInt(result.y),
            Mathf.CeilToInt(result.z)) + new Vector3(-0.5f, 0, -0.5f);
    }

    public static Vector3 GridPosToworldPosEdge(Vector3Int pos, Zennerix.FourDirAxis dir)
    {
        // y stays 0 whatever pos.y is; for example, (2,1,3) with PositiveX gives grid (2.5,0,3)
        // before conversion.
        Vector3 checkpos = new Vector3();
        switch (dir)
        {
            case Zennerix.FourDirAxis.PositiveX:
                checkpos.x = pos.x + 0.5f;
                checkpos.z = pos.z;
                break;
            case Zennerix.FourDirAxis.PositiveZ:
                checkpos.x = pos.x;
                checkpos.z = pos.z + 0.5f;
                break;
            case Zennerix.FourDirAxis.NegativeX:
                checkpos.x = pos.x - 0.5f;
                checkpos.z = pos.z;
                break;
            case Zennerix.FourDirAxis.NegativeZ:
                checkpos.x = pos.x;
                checkpos.z = pos.z - 0.5f;
                break;
        }

        return TiledMapTransfrom.GridPosToworldPos(checkpos);
    }
    public static Zennerix.FourDirAxis getEdage(Vector3 pos, bool isworld)
    {
        if (isworld)
        {
            pos = TiledMapTransfrom.WorldPosToGridPos(pos);
        }

        // For non-negative coordinates, v is the point's offset inside its cell, from 0 to 1
        // measured from the cell's lower corner. The cell's two diagonals split it into four
        // triangles, one per returned direction. Example: v=(0.6,0.1) has x>y and x<1-y, so the
        // result is PositiveZ.
        Vector2 v = new Vector2((pos.x + 0.5f) % 1, (pos.z + 0.5f) % 1);
        if (v.x > v.y)
        {
            if (v.x < 1 - v.y)
                return Zennerix.FourDirAxis.PositiveZ;
            else
                return Zennerix.FourDirAxis.NegativeX;
        }
        else
        {
            if (v.x < 1 - v.y)
                return Zennerix.FourDirAxis.PositiveX;
            else
                return Zennerix.FourDirAxis.NegativeZ;
        }
    }


    #region LocalPos
    /// <summary>
    /// Local space keeps x and z in grid units and only scales y by FloorHeight; LocalPosToGridPos
    /// below reverses this.
    /// </summary>
    public static Vector3 GridPosToLocalPos(Vector3 pos)
    {
        pos.y = pos.y*FloorHeight;
        return pos;
    }
    public static Vector3 GridPosToLocalPos(int3 pos)
    {
        return new Vector3(pos.x, pos.y*FloorHeight, pos.z);
    }
    public static Vector3 LocalPosToGridPos(Vector3 pos)
    {
        pos.y = pos.y / FloorHeight;
        return pos;
    }
    #endregion
}
}
