/*
 * Stores the map as three flat arrays, for blocks, area ids and building ids, all sharing one
 * x-major index. Plain accessors check coordinates with MapModule.CheckPointInMap and return null
 * or 0, or skip the write, when out of range; the Unsafe variants index directly. Building writes
 * also mark the school's purple-star flag dirty. The constructor allocates every cell and
 * InitGround marks the y = 0 layer as ground.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace Zennerix.Map
{
    [Serializable]
    public sealed class MapData
    {
        /// <summary>
        /// Copies of the mapSize components read by GetIndex.
        /// </summary>
        public int   mapSizeX;
        public int   mapSizeY;
        public int   mapSizeZ;
        public Vector3Int mapSize;

        /// <summary>
        /// Equals the length the constructor gives each array.
        /// </summary>
        public int dataLength
        {
            get => mapSize.x * mapSize.y * mapSize.z;
        }

        [HideInInspector] private Block[] blockData;
        [HideInInspector] private long[]  areaData;
        [HideInInspector] private long[]  BuildingData;

        #region API

        public Block[] Blocks => blockData;

        public int GetIndex(Vector3Int pos)
        {
           // Size (4, 3, 5) maps (2, 1, 3) to 2 * 15 + 1 * 5 + 3 = 38.
           return pos.x * mapSizeY * mapSizeZ + pos.y * mapSizeZ + pos.z;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private int GetIndex(int x, int y, int z)
        {
            return x * mapSizeY * mapSizeZ + y * mapSizeZ + z;
        }

        public Block GetBlockData(int x, int y, int z)
        {
            // Bounds come from the map module's check, not from this object's size fields.
            if (!Module<MapModule>.Instance.CheckPointInMap(x, y, z)) return null;
            return blockData[GetIndex(x, y, z)];
        }

        public Block GetBlockDataUnsafe(int x, int y, int z)
        {
            // No bounds check: a z equal to the size wraps into the next row, so (0, 0, 5) with
            // size z 5 reads cell (0, 1, 0), and an index beyond the array throws.
            return blockData[GetIndex(x, y, z)];
        }

        public long GetArea(int x, int y, int z)
        {
            if (!Module<MapModule>.Instance.CheckPointInMap(x,y,z))
                return 0;
            return areaData[GetIndex(x, y, z)];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public long GetAreaUnsafe(int x, int y, int z)
        {
            return areaData[GetIndex(x, y, z)];
        }

        public void SetAreaUnsafe(int x, int y, int z, long areaId)
        {
            areaData[GetIndex(x, y, z)] = areaId;
        }

        public void SetArea(int x, int y, int z, long areaId)
        {
            if (!Module<MapModule>.Instance.CheckPointInMap(x,y,z)) return;
            areaData[GetIndex(x, y, z)] = areaId;
            
        }

        public long GetBuildingData(int x ,int y ,int z)
        {
            if (!Module<MapModule>.Instance.CheckPointInMap(x,y,z))
                return 0;
            return BuildingData[GetIndex(x, y, z)];
        }
        public long GetBuildingDataUnsafe(int x ,int y ,int z)
        {
            return BuildingData[GetIndex(x, y, z)];
        }

        public void SetBuildingData(int x ,int y ,int z, long buildingGuid)
        {
            if (!Module<MapModule>.Instance.CheckPointInMap(x,y,z))
                return;
            BuildingData[GetIndex(x, y, z)] = buildingGuid;
            // The flag is marked only when the write actually happens.
            Module<SchoolModule>.Instance?.purpleStarUpdateFlag.SetDirty();
            
        }

        public void SetBuildingDataUnsafe(int x ,int y ,int z, long buildingGuid)
        {
            BuildingData[GetIndex(x, y, z)] = buildingGuid;
            Module<SchoolModule>.Instance?.purpleStarUpdateFlag.SetDirty();
        }

        #endregion

        #region Init

        public MapData(Vector3Int _mapSize)
        {
            mapSize  = _mapSize;
            mapSizeX = mapSize.x;
            mapSizeY = mapSize.y;
            mapSizeZ = mapSize.z;
            
            int capacity = mapSizeX * mapSizeY * mapSizeZ;
            blockData  = new Block[capacity];
            areaData   = new long[capacity];
            BuildingData = new long[capacity];

            for (int x = 0; x < mapSize.x; x++)
            {
                for (int y = 0; y < mapSize.y; y++)
                {
                    for (int z = 0; z < mapSize.z; z++)
                    {
                        // Every cell gets its own Block carrying its coordinates, so Blocks never
                        // holds null entries.
                        blockData[GetIndex(x, y, z)] = new Block(new Vector3Int(x, y, z));
                    }
                }
            }
        }

        public void InitGround()
        {
            for (int x = 0; x < mapSize.x; x++)
            {
                for (int z = 0; z < mapSize.z; z++)
                {
                    // Only the bottom layer gets ground.
                    blockData[GetIndex(x, 0, z)].haveGround = true;
                }
            }
        }

        #endregion
    }
}
