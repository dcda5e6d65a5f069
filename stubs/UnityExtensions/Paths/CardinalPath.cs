// Stand-in for the UnityExtensions add-on: UnityExtensions.Paths (a cardinal spline through local control points, measured by length).
using System.Collections.Generic;
using UnityEngine;

namespace UnityExtensions.Paths
{
    public abstract class Path : MonoBehaviour
    {
        // A place on the path: the segment index and the time within it (0..1).
        public struct Location
        {
            public int index;
            public float time;

            public Location(int index, float time)
            {
                this.index = index;
                this.time = time;
            }
        }

        protected const int SamplesPerSegment = 16;

        public abstract int segmentCount { get; }

        public abstract Vector3 GetPoint(Location location);

        public float length
        {
            get
            {
                float total = 0f;
                for (int i = 0; i < segmentCount; i++) total += SegmentLength(i);
                return total;
            }
        }

        float SegmentLength(int i)
        {
            float len = 0f;
            foreach (float d in Steps(i)) len += d;
            return len;
        }

        // The lengths of segment i's sampled steps, from its start.
        IEnumerable<float> Steps(int i)
        {
            var prev = GetPoint(new Location(i, 0f));
            for (int s = 1; s <= SamplesPerSegment; s++)
            {
                var p = GetPoint(new Location(i, s / (float)SamplesPerSegment));
                yield return Vector3.Distance(prev, p);
                prev = p;
            }
        }

        // Walks the sampled polyline to the given distance from the start (clamped to the ends).
        public Location GetLocationByLength(float distance)
        {
            if (segmentCount == 0) return default;
            for (int i = 0; i < segmentCount; i++)
            {
                int s = 0;
                foreach (float d in Steps(i))
                {
                    s++;
                    if (distance <= d)
                    {
                        float t = d > 0f ? distance / d : 0f;
                        return new Location(i, (s - 1 + t) / SamplesPerSegment);
                    }
                    distance -= d;
                }
            }
            return new Location(segmentCount - 1, 1f);
        }
    }

    public class CardinalPath : Path
    {
        public List<Vector3> localPoints = new List<Vector3>();
        public bool circular;
        public float tension = 0.5f;

        public override int segmentCount => localPoints.Count < 2 ? 0 : circular ? localPoints.Count : localPoints.Count - 1;

        Vector3 Point(int i)
        {
            int n = localPoints.Count;
            i = circular ? ((i % n) + n) % n : Mathf.Clamp(i, 0, n - 1);
            return localPoints[i];
        }

        public override Vector3 GetPoint(Location location)
        {
            int i = location.index;
            float t = location.time, t2 = t * t, t3 = t2 * t;
            Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
            var m1 = (p2 - p0) * tension;
            var m2 = (p3 - p1) * tension;
            var local = (2 * t3 - 3 * t2 + 1) * p1 + (t3 - 2 * t2 + t) * m1 + (-2 * t3 + 3 * t2) * p2 + (t3 - t2) * m2;
            return transform.TransformPoint(local);
        }
    }
}
