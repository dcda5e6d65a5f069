/*
 * Flag reasons describing the outcome of a map state check, and a contract whose Check takes
 * MapStateCheckData and returns a bool.
 */
using System;
using Zennerix;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs.WallNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.MapNs
{
    /// <summary>
    /// Bits 0 to 16 and 18 to 20 are used, and outofRange bit 30, 1073741824, clear of the others.
    /// </summary>
    [Flags]
    public enum ReasonEnum
    {
        inside =         1,
        outside =        1 << 1,
        needWall =       1 << 2,
        neednoWall =     1 << 3,
        needFurniture =  1 << 4,
        neednoFurniture =1 << 5,
        needWindow =     1 << 6,
        neednoWindow =   1 << 7,
        needwallPaper = 1 << 8,
        neednowallPaper = 1 << 9,
        outOfFacility = 1 << 10,
        needGround = 1 << 11,
        invalidArea = 1 << 12,
        needCarpet = 1 << 13,
        needNoCarpet = 1 << 14,
        needNoCeiling = 1 << 15,
        /// <summary>
        /// Listed among the low bits but valued 1 &lt;&lt; 30, so it is out of numeric order;
        /// reasons combine with |, for example needWall | outofRange is 4 + 1073741824 =
        /// 1073741828.
        /// </summary>
        outofRange =                1 << 30,
        /// <summary>
        /// Bit 17 is skipped, so the next member jumps to 1 &lt;&lt; 18.
        /// </summary>
        CheckPointInMap = 1 << 16,
        CantPlaceInThisBlockOnMapState = 1 << 18,
        CantPlaceFurnitureOnStair = 1 << 19,
        CantPlaceFurnitureWithoutStair = 1 << 20,
    }
   
    public interface I_MapStateCheckable
    {
        bool Check(MapStateCheckData CheckData);
    }
}
