/*
 * Keeps a per-cell grid of `MapFieldBlock` that matches the map size, used to compute one field
 * layer. `InitLazy` must run first, because `Update`, `Reset` and `March` do nothing while
 * `layerData` is null. `InitLazy` allocates the grid only when it is missing or the map size has
 * changed, and gives every block its flat index and 3D position. `Update` clears all blocks, then
 * seeds cells from each non-blacklisted source's initial grids, chaining them through
 * `nextToIterate`. `March` advances `marchCurrent` one step toward the cell at (`x`, 0, `z`) when
 * that cell was reached and the map allows the move.
 */
using FrameworkNs;
using Helpers2;
using Zennerix.Map;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class MapFieldLayerRuntime
    {
        public Array3D<MapFieldBlock> layerData;
        Vector3Int currentSize;

        public void InitLazy()
        {
            var size = Module<MapModule>.Instance.MapSize;
            // When the size is unchanged, the existing grid and its contents are kept.
            if (layerData != null && currentSize == size)
            {
                return;
            }
            currentSize = size;
            layerData = new Array3D<MapFieldBlock>(size.x, size.y, size.z);
            int index = 0;
            for (int i = 0; i < layerData.Array.Length; i++)
            {
                // Each block's `index` equals its slot in the flat `Array`. `nextToIterate` and
                // `listStart` refer to these slots.
                index = i;
                layerData.Array[i].index = index;
                // Only set here. `Reset` leaves `color` untouched.
                layerData.Array[i].color.r = 100f;
            }
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    for (int z = 0; z < size.z; z++)
                    {
                        // Positions are written through the 3D indexer, so they agree with however
                        // `Array3D` maps coordinates to flat slots.
                        layerData[x, y, z].position = new Vector3Int(x, y, z);
                    }
                }
            }
        }

        [NonMainThread]
        internal void Update(MapFieldLayer layer)
        {
            Update(layer.sources, layer);
        }

        [NonMainThread]
        internal void Update(IEnumerable<I_MapFieldSource> sources, MapFieldLayer layer)
        {
            if (layerData == null) { return; }
            // Clears the `iterated` flags and distances from the previous run so that no cell
            // looks already claimed.
            Reset();
            var listStart = -1;
            // Sources are seeded in ascending `range`, and the first source to reach a cell keeps
            // it. For example, if A (range 5) and B (range 10) both list cell (2,0,3), A marks it
            // iterated and B skips it.
            foreach (var item in sources.OrderBy((s) => s.range))
            {
                if (Module<MapModule>.Instance.mapFieldModule.blacklist.Contains(item)) continue;
                foreach (var pos in item.GetInitialGrids())
                {
                    // Taken by `ref` because `MapFieldBlock` is a struct; changes made to a copy
                    // would be lost.
                    ref var block = ref layerData[pos.x, pos.y, pos.z];
                    if (!block.iterated)
                    {
                        block.distance = 0;
                        block.source = item;
                        // Each seeded block is prepended, so the chain runs from the last seeded
                        // cell back to the first. -1 ends the chain.
                        block.nextToIterate = listStart;
                        block.iterated = true;
                        listStart = block.index;
                        block.specialState = SpecialBlockState.source;
                    }
                }
            }
        }

        /// <summary>
        /// Membership in `tempSourceRooms` takes priority. A room whose organization has a non-null
        /// module list with no `ServiceProviderWidget` becomes `coveredRoom`. A null module list
        /// gives `none`.
        /// </summary>
        void GetSpecialState(ref MapFieldBlock block, Room room)
        {
            if (Module<MapModule>.Instance.mapFieldModule.tempSourceRooms.Contains(room))
            {
                block.specialState = SpecialBlockState.source;
            }
            else if (room.facility.organization.modules != null && !room.facility.organization.modules.Any(m => m is ServiceProviderWidget))
            {
                block.specialState = SpecialBlockState.coveredRoom;
            }
            else
            {
                block.specialState = SpecialBlockState.none;
            }
        }

        /// <summary>
        /// Keeps `index`, `position`, `nextToIterate` and `color`, so the grid layout survives.
        /// </summary>
        public void Reset()
        {
            if (layerData == null) { return; }
            for (int i = 0; i < layerData.Array.Length; i++)
            {
                layerData.Array[i].Reset();
            }
        }

        #region March
        /// <summary>
        /// The casts in `March` truncate these toward zero, so 4.7 selects column 4.
        /// </summary>
        float x, z;
        MapFieldBlock marchCurrent, marchNext;
        internal bool March()
        {
            if (layerData == null) { return false; }
            marchNext = layerData.TryGet((int)x, 0, (int)z, out var inRange);
            if (!inRange) return false;
            // A distance still at `float.MaxValue` means `Reset` ran and the cell was never
            // reached.
            if (marchNext.distance < float.MaxValue)
            {
                var block = Module<MapModule>.Instance.GetBlock(marchCurrent.position);
                // The step direction in the XZ plane from the current cell to the target. The
                // check is made against the map block at the current position.
                var dir = VectorInt3Tool.XZ(marchNext.position) - VectorInt3Tool.XZ(marchCurrent.position) ;
                if (block.CanPassAnd(dir))
                {
                    marchCurrent = marchNext;
                    return true;
                }
            }
            return false;
        }
        #endregion
    }

    public struct MapFieldBlock
    {
        public Vector3Int position;
        public int index;
        public I_MapFieldSource source;
        public float distance;
        public int previous;
        public bool iterated;
        public SpecialBlockState specialState;
        public int nextToIterate;
        public Color color;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            source = null;
            // `float.MaxValue` marks the cell as unreached.
            distance = float.MaxValue;
            previous = -1;
            iterated = false;
            specialState = SpecialBlockState.none;
        }
    }
}
