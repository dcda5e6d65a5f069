/*
 * Changes cleanliness around a world point: the point becomes a grid cell, each cell found within
 * the Range field is checked against the map, and in-map cells are changed by value.
 */
using UnityEngine;
using UnityEngine.Events;
using Unity.Mathematics;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;
using CydaLin;
using Zennerix.MissionSystem;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using PlaceFinderTools;

namespace ProjectSchoolNs.CleanlinessNs
{
    public class ModifyCleanliness_PositionEventEffect : PositionEventEffect
    {
        public float value;
        public int Range;

        public override void Invoke(Vector3 position, float range)
        {
            foreach (var item in PlaceFinder.PointSearchNoGC(TiledMapTransfrom.WorldPosToGridPosToInt3(position), Range))
            {
                // The bounds check must come first because ModifyCleanlinessUnsafe reads the block
                // without checking.
                if (MapModule.Instance.CheckPointInMap(item))
                {
                    MapModule.Instance.CleanlinessSubModule.ModifyCleanlinessUnsafe(new Vector3Int(item.x, item.y, item.z), value);
                }
            }

        }
    }
}
