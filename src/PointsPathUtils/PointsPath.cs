/*
 * A polyline whose total length is cached and recomputed by each mutator, and which is sampled by
 * normalised progress along its arc length. Editing the list from GetPoints, or the public fields,
 * directly leaves totalLength unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PointsPathUtils
{
    [System.Serializable]
    public class PointsPath
    {
        public List<Vector3> points;
        public float totalLength; // 用于存储整个路径的总长度

        /// <summary>
        /// Sums the distances between consecutive points; the result is zero when there are fewer
        /// than two points.
        /// </summary>
        private void GenTotalLength()
        {
            totalLength = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                totalLength += Vector3.Distance(points[i], points[i + 1]);
            }
        }

        public List<Vector3> GetPoints() => points;

        public void SetPoint(int index, Vector3 point)
        {
            points[index] = point;
            GenTotalLength();
        }

        public void AddPoint(Vector3 point)
        {
            points.Add(point);
            GenTotalLength();
        }

        public void RemovePoint(int index)
        {
            points.RemoveAt(index);
            GenTotalLength();
        }

        public void InsertPoint(int index, Vector3 point)
        {
            points.Insert(index, point);
            GenTotalLength();
        }

        public Vector3 GetPointInPaths(float process)
        {
            process = Mathf.Clamp01(process); // 确保process在0和1之间

            if (points.Count == 0)
            {
                return Vector3.zero;
            }

            if (points.Count == 1)
            {
                return points[0];
            }

            // Example: for points (0,0,0), (3,0,0), (3,0,4) the total is 7. Progress 0.5 gives a
            // target of 3.5. The first segment ends at 3, so the second segment, of length 4, is
            // used at progress 1 - 3.5/4 = 0.125, giving (3,0,0.5).
            float targetLength = process * totalLength; // 目标进度对应的实际长度
            float currentLength = 0f;

            for (int i = 0; i < points.Count - 1; i++)
            {
                float segmentLength = Vector3.Distance(points[i], points[i + 1]);
                currentLength += segmentLength;

                // The strict comparison moves a target that lands exactly on a joint onto the next
                // segment at progress 0. It also lets a target of full length fall through the
                // loop.
                if (currentLength > targetLength)
                {
                    float remainingLength = currentLength - targetLength;
                    float segmentProgress = 1 - (remainingLength / segmentLength);
                    return Vector3.Lerp(points[i], points[i + 1], segmentProgress);
                }
            }

            // Reached when the target equals the whole length, for example at progress 1.
            return points[points.Count - 1]; // 如果由于某种原因未找到位置，则返回最后一个点
        }
    }
}
