/*
 * Generates 100 random local points on the first lookup and returns them by index. Each point lies
 * within ±randomSize on x and z and has its own random yaw.
 */
using System.Linq;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions;
using Random = UnityEngine.Random;

namespace ActorFinder
{
    public class RandomLayout : ActorLayout
    {
        public Vector2 randomSize;
        public Vector4[] temp;
        public float rotation;
        private void GenPoint()
        {
            temp = new Vector4[100];
            for (int i = 0; i < 100; i++)
            {
                // The integer overload of Random.Range gives whole degrees from 0 to 359. The
                // float ranges for position include both ends.
                temp[i] = new Vector4(Random.Range(-randomSize.x, randomSize.x), 0, Random.Range(-randomSize.y, randomSize.y),Random.Range(0,360));
            }
        }
        public override Vector4 GetlocalPoint(int id)
        {
            if (temp == null)
            {
                GenPoint();
            }
            // Ids beyond 99 repeat the last point instead of generating more.
            if (id < 0 || id > temp.Length - 1)
            {
                if (temp.Length != 0)
                {
                    Vector4 point = temp.Last();
                    // The stored w is passed in again as the angle, so each point keeps its own
                    // random yaw.
                    return Helpers.MergeV3AndFloat(point, point.w);
                }
                return Helpers.MergeV3AndFloat(Vector3.zero, 0);
            }
            else
            {
                Vector4 point = temp[id];
                return Helpers.MergeV3AndFloat(point, point.w);
            }
        }
    }
}
