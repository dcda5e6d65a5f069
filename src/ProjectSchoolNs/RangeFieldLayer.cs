/*
 * Map field layer asset, created from the DataTable/MapData menu, that adds an integer index.
 */
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(
        menuName = "DataTable/MapData/" + "RangeFieldLayer")]
    public class RangeFieldLayer : RealMapFieldLayer
    {
        public int index;
    }
}
