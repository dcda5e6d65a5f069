/*
 * Returns points produced by PlaceFinder.PointSearch around the origin, each paired with this
 * layout's fixed rotation.
 */
using PlaceFinderTools;
using System.Linq;
using UnityEngine;

namespace ActorFinder
{
    public class CenterLayout : ActorLayout
    {
        public float rotation;
        /// <summary>
        /// Static cache, filled on the first lookup and shared by every CenterLayout, so the search
        /// runs once per session.
        /// </summary>
        public static Vector3Int[] temp;
        public override Vector4 GetlocalPoint(int id)
        {
            if (temp == null)
            {
                temp = PlaceFinder.PointSearch(Vector3Int.zero, 10).ToArray();
            }
            // Negative or too-large ids fall back to the last cached point, or to the origin if
            // the search returned nothing.
            if (id < 0 || id > temp.Length - 1)
            {
                if (temp.Length != 0)
                {
                    return Helpers.MergeV3AndFloat(temp.Last(), rotation);
                }
                return Helpers.MergeV3AndFloat(Vector3.zero, rotation);
            }
            else
            {
                return Helpers.MergeV3AndFloat(temp[id], rotation);
            }
        }

    }
}
