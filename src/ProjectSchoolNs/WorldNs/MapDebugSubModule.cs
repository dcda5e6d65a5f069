/*
 * Debug helpers that overwrite the ground on every cell of the map's y = 0 layer through
 * MapModule.SetGround.
 */
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs.WorldNs
{
    public class MapDebugSubModule : MapSubModule
    {
        public void PadGround(int groundID, bool padHold)
        {
            for (int i = 0; i < Module<MapModule>.Instance.MapSize.x; i++)
            {
                for (int j = 0; j < Module<MapModule>.Instance.MapSize.z; j++)
                {
                    var pos = new Vector3Int(i, 0, j);
                    // With padHold false, every cell gets groundID. With padHold true, only cells
                    // the land sub module reports as held get it.
                    if(!padHold || Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(pos))
                        Module<MapModule>.Instance.SetGround(pos, groundID);
                }
            }
        }

        public void CleanGround()
        {
            for (int i = 0; i < Module<MapModule>.Instance.MapSize.x; i++)
            {
                for (int j = 0; j < Module<MapModule>.Instance.MapSize.z; j++)
                {
                    var pos = new Vector3Int(i, 0, j);

                    // Ground ID 0 is written to every cell, whatever its hold state.
                    Module<MapModule>.Instance.SetGround(pos, 0);
                }
            }
        }
    }
}
