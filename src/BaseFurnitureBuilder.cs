/*
 * Runs the shared part of placing one furniture item: the map-field preview, the wall display mode
 * and the map selector. SetData starts or switches the item being built. It records the wall mode
 * from before the build, applies the item's mode, and attaches the reusable tempSource to the
 * item's service layer. UpdateField is meant to be called as the preview moves; it redraws that
 * layer's range when the grid position changes. StopBuildInternal restores the recorded wall mode,
 * re-enables the selector and detaches tempSource. CheckFurnitureHight is a stateless check of
 * which floors an item may occupy.
 */
using Zennerix;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

public abstract class BaseFurnitureBuilder : BaseBuilder
{
    protected const string furnitureGizmosTag = "FurnitureGizmos";
    protected const int hideColliderLayer = 29;

    public Furniture buildFurniture { get; private set; }

    /// <summary>
    /// Falls back to the origin when the map module or its input submodule does not exist yet.
    /// </summary>
    protected Vector3 GridPos
    {
        get
        {
            if (FrameworkNs.Module<MapModule>.Instance == null || FrameworkNs.Module<MapModule>.Instance.MapInputSubModule == null)
                return Vector3.zero;
            return FrameworkNs.Module<MapModule>.Instance.MapInputSubModule.mousePosition;
        }
    }

    /// <summary>
    /// True while an item is set; SetData sets it and StopBuildInternal clears it.
    /// </summary>
    private bool isBuilding => buildFurniture;

    /// <summary>
    /// True only while tempSource is attached to a layer, which SetData does only for layers that
    /// show in build mode and only outside organization editing.
    /// </summary>
    protected bool showMapField => tempSource.layer;

    /// <summary>
    /// A null item just clears buildFurniture and changes nothing else. The wall mode is recorded
    /// only when none is recorded, so switching items mid-build keeps the mode from before the
    /// build.
    /// </summary>
    protected void SetData(Furniture buildFurniture)
    {
        this.buildFurniture = buildFurniture;
        if (!buildFurniture)
            return;

        if(buildFurniture.buildingWallShowType!=Furniture.BuildingWallShowType.None)
        {
            if (originalWallShowType == WallShowType.none)
                originalWallShowType = FrameworkNs.Module<MapModule>.Instance.WallSubModule.CurrentType;

            FrameworkNs.Module<MapModule>.Instance.WallSubModule.SetWallDisplayMode(
                (buildFurniture.buildingWallShowType == Furniture.BuildingWallShowType.Full)
                    ? WallShowType.full
                    : WallShowType.hide);
        }

        FrameworkNs.Module<MapModule>.Instance.MapSelecterSubModule.Disable(false);

        // Detaches any source left from the previous item before it may be attached to a new
        // layer.
        ClearTempSource();
        if (!UI_BuildMode_OrganizationModePanel.instance.isEditing &&
            FrameworkNs.Module<MapModule>.Instance.mapFieldModule.idDict.TryGetValue(buildFurniture.fakeService, out var layer) &&
            layer.showLayerInBuild)
        {
            tempSource.layer = layer;
            // Example: with overrideServiceRange 0 and a layer range of 6 the preview range is 6;
            // with an override of 3 it is 3.
            tempSource.range = (buildFurniture.overrideServiceRange > 0) ? buildFurniture.overrideServiceRange : layer.range;
            layer.TryAddSource(tempSource);
            FrameworkNs.Module<MapModule>.Instance.mapFieldModule.Show(tempSource);
            UI_Main.Instance.serviceCounter.SetData(buildFurniture);
        }
    }

    protected override void StopBuildInternal()
    {
        // Makes a repeated stop a no-op, so the selector is not re-enabled twice.
        if (!isBuilding)
            return;

        // Restores whenever an item of this build changed the mode and recorded the original, even
        // if the current item did not; resetting to none lets the next build record afresh.
        if(originalWallShowType!=WallShowType.none)
        {
            FrameworkNs.Module<MapModule>.Instance.WallSubModule.SetWallDisplayMode(originalWallShowType);
            originalWallShowType = WallShowType.none;
        }

        FrameworkNs.Module<MapModule>.Instance.MapSelecterSubModule.Enable();

        buildFurniture = null;
        ClearTempSource();
    }

    /// <summary>
    /// Clears the range field at the last recorded position, then resets lastPos so the next
    /// preview starts from a known value.
    /// </summary>
    private void ClearTempSource()
    {
        if (showMapField)
        {
            tempSource.layer.TryRemoveSource(tempSource);
            FrameworkNs.Module<MapModule>.Instance.mapFieldModule.Hide();
            FrameworkNs.Module<MapModule>.Instance.mapFieldModule.SetRangeFieldSource(tempSource.pos, tempSource, false);
        }

        tempSource.layer = null;
        lastPos = default;
    }

    /// <summary>
    /// none means nothing is recorded, which is what SetData tests before recording.
    /// </summary>
    private WallShowType originalWallShowType = WallShowType.none;

    protected Zennerix.FourDirAxis origDir;
    protected readonly TempMapFieldSource tempSource = new TempMapFieldSource();

    private Vector3Int lastPos;
    /// <summary>
    /// Latched: once a position change is seen it stays set until the layer has actually been
    /// updated.
    /// </summary>
    private bool needUpdateServiceRange;

    protected void UpdateField(bool canBuild)
    {
        if (!showMapField)
            return;
        if (!needUpdateServiceRange)
            needUpdateServiceRange = (tempSource.pos != lastPos);
        if (needUpdateServiceRange)
        {
            // Range layers update at once: the old position is switched off, and the new one is
            // switched on only where the item can be built.
            if (tempSource.layer is RangeFieldLayer)
            {
                FrameworkNs.Module<MapModule>.Instance.mapFieldModule.SetRangeFieldSource(lastPos, tempSource, false);
                if (canBuild)
                    FrameworkNs.Module<MapModule>.Instance.mapFieldModule.SetRangeFieldSource(tempSource.pos, tempSource,
                        true);
                needUpdateServiceRange = false;
            }
            else
            {
                // 每5帧更新一次
                if (Time.frameCount % 5 == 3)
                {
                    FrameworkNs.Module<MapModule>.Instance.mapFieldModule.NeedUpdateLayers();
                    needUpdateServiceRange = false;
                }
            }
        }

        // Updated on every call, so the next call compares against this frame's position.
        lastPos = tempSource.pos;
    }

    /// <summary>
    /// Example with MaxBuildingFloor 3: y = 3 passes for any item, y = 4 passes only for roofs, and
    /// y = 5 fails for a roof whose prefab contains a FurniturePillar.
    /// </summary>
    public static bool CheckFurnitureHight(Furniture furniture, Vector3Int pos)
    {
        if (!furniture)
            return false;
        if (pos.y <= FrameworkNs.Module<MapModule>.Instance.MaxBuildingFloor)
            return true;

        if (furniture.uIPanelType != PlaceableBase.UIPanelType.roof)
            return false;

        //由于使hight>0的可放置屋顶，使其额外显示靠墙墙壁及柱子，故需禁止以下条件放置
        if (pos.y > FrameworkNs.Module<MapModule>.Instance.MaxBuildingFloor + 1 &&
            furniture.prefab.GetComponentInChildren<FurniturePillar>())
            return false;

        return true;
    }
}
