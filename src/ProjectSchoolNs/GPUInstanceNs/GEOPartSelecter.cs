/*
 * Resolves a named geometry part, or a span from a start part to an end part, from a group config.
 * The result is cached in tempPart along with the config version it was built from, and reading
 * part always refreshes first.
 */
using System;

namespace ProjectSchoolNs.GPUInstanceNs
{
    /// <summary>
    /// 从几何组配置中选一段几何（单个部件，或 Start 到 End 的连续一段）；
    /// 配置的版本变化时重新查找，结果缓存在 tempPart
    /// </summary>
    [Serializable]
    public struct GEOPartSelecter
    {
        public GeoGroupConfig config;
        public string Start;
        public bool useRange;
        public string End;

        [NonSerialized]
        public int version;

        [NonSerialized]
        public GEOPartV2 tempPart;

        /// <summary>
        /// 选中的几何，必要时先刷新
        /// </summary>
        public GEOPartV2 part
        {
            get
            {
                RefreshGeo();
                return tempPart;
            }
        }

        /// <summary>
        /// 配置版本变化时重新查找；没有配置时 ControlID 为 -1
        /// </summary>
        public void RefreshGeo()
        {
            if (config == null)
            {
                tempPart.ControlID = -1;
                return;
            }

            // The cache is reused only while the version and ControlID still match and the range
            // end is non-zero; a zero end, as left by a failed lookup, forces a new lookup on
            // every read.
            if (version == config.version && tempPart.ControlID == config.ControlID && tempPart.GeoRange.y != 0)
            {
                return;
            }

            version = config.version;
            tempPart = new GEOPartV2 { ControlID = config.ControlID };
            if (string.IsNullOrEmpty(Start) || !config.TryGetGEOPart(Start, out var startPart))
            {
                return;
            }

            tempPart.Name = startPart.Name;
            tempPart.GeoRange.x = startPart.GeoRange.x;
            // Example: if Start spans 10 to 20 and End spans 30 to 45, useRange gives the range 10
            // to 45; if End is empty or not found, the range stays 10 to 20.
            tempPart.GeoRange.y = useRange && !string.IsNullOrEmpty(End) && config.TryGetGEOPart(End, out var endPart)
                ? endPart.GeoRange.y
                : startPart.GeoRange.y;
        }
    }
}
