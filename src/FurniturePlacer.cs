/*
 * Finds the grid cell under the mouse for furniture that may be stacked on copies of itself or
 * snapped to pillars. Reading GridSnapPos updates the shared state: isStacking, stackDir,
 * ignoreFloor and wallDir. The wall direction comes from the same raycast. canSnapToWall and
 * IgnoreFloor should therefore be read after GridSnapPos.
 */
using static Zennerix.Map.Block;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

public abstract class FurniturePlacer : BaseFurnitureBuilder
{
    protected OtherFloorPart stackablePart;
    protected bool isStacking;
    private int ignoreFloor;
    /// <summary>
    /// -1 when not stacking; otherwise 0 when stacking on top of a hit copy, or 1 when placing
    /// under a copy that sits above the ground cell.
    /// </summary>
    protected int IgnoreFloor => isStacking ? ignoreFloor : -1;
    protected Zennerix.FourDirAxis stackDir, wallDir;

    /// <summary>
    /// wallDir comes from the most recent raycast in GridSnapPos.
    /// </summary>
    protected bool canSnapToWall => (buildFurniture != null && (buildFurniture.FurnitureType.isWindow || buildFurniture.FurnitureType.isDoor)) && wallDir != Zennerix.FourDirAxis.None;

    protected Vector3Int GridSnapPos
    {
        get
        {
            // Reset on every read, so a stale stack from the previous frame is never reported.
            isStacking = false;
            // 获得射线碰撞物体坐标，进行Snap并覆盖原坐标
            var collider = FrameworkNs.Module<MapModule>.Instance.MapCollider.RaycastOctree(
                FrameworkNs.Module<MapModule>.Instance.MapInputSubModule.mouseRay, 200f,
                                MapLayer.Furniture | MapLayer.Room | MapLayer.Facility | MapLayer.Building |
                                MapLayer.Organization | MapLayer.Road, CheckAirPoint, out var hitPoint, out wallDir);
            if (collider != null)
            {
                if (collider is FurnitureInstance instance)
                {
                    // Stacks on top only when the hit copy is below the floor in view and the
                    // ground slot above it is empty.
                    if (stackablePart && instance.furniture == buildFurniture && instance.pos.y <
                        FrameworkNs.Module<MapModule>.Instance.FloorViewSubModule.CurrentFloor)
                    {
                        var tempStackPos = instance.pos + Vector3Int.up;
                        if (FrameworkNs.Module<MapModule>.Instance
                                .GetFurniture(tempStackPos, FurnitureSlot.ground) == null)
                        {
                            isStacking = true;
                            stackDir = instance.dir;
                            ignoreFloor = 0;
                            return tempStackPos;
                        }
                    }

                    foreach (var behaviour in instance.behaviourList)
                    {
                        if (behaviour is FurniturePillar)
                        {
                            // Snaps to the cell two units above the hit point on the pillar.
                            return (hitPoint + Vector3.up * 2).WorldPosToGridPosToVector3Int();
                        }
                    }
                }
            }
            var ret = GridSnapPosGround;
            if (stackablePart)
            {
                var tempStackPos = ret + Vector3Int.up;
                var instance = FrameworkNs.Module<MapModule>.Instance.GetFurniture(tempStackPos, FurnitureSlot.ground);
                if (instance != null && instance.furniture == buildFurniture)
                {
                    isStacking = true;
                    stackDir = instance.dir;
                    ignoreFloor = 1;
                    // This equals ret, because the copy sits one cell above it. Example: ret (4,
                    // 0, 7) with a copy at (4, 1, 7) returns (4, 0, 7), with ignoreFloor 1.
                    return instance.pos + Vector3Int.down;
                }
            }
            return ret;
        }
    }
}
