/*
 * Serializable geometry part: name, control id and an integer range.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.GPUInstanceNs
{
    [Serializable]
    public struct GEOPartV2
    {
        public string Name;
        public int ControlID;
        public Vector2Int GeoRange;
    }
}
