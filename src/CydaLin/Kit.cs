using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CydaLin
{
    /// <summary>
    /// 常用小工具：随机数（区间、正态分布）、射线与平面求交、扇区求交、软阈值函数、清空子物体
    /// </summary>
    public static class Kit
    {
        /// <summary>
        /// [min, max) 中的随机整数；min 等于 max 时为 min
        /// </summary>
        public static int GetRandomRange(int min, int max) => Random.Range(min, max);

        /// <summary>
        /// [x, y] 中的随机整数（含 y）
        /// </summary>
        public static int RandomVector2IntEndInclusive(this Vector2Int range) => Random.Range(range.x, range.y + 1);

        /// <summary>
        /// [x, y] 中的随机小数
        /// </summary>
        public static float RandomVector2(this Vector2 range) => Random.Range(range.x, range.y);

        /// <summary>
        /// 均值 mean、标准差 sigma 的正态分布随机数（Box-Muller）
        /// </summary>
        public static float RandomGaussian(float mean, float sigma)
        {
            float u1 = 1f - Random.value;
            float u2 = Random.value;
            float standard = Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
            return mean + sigma * standard;
        }

        public static float GenGaussianDistribution(float sigma, float mean = 0f) => RandomGaussian(mean, sigma);

        /// <summary>
        /// 各轴独立、标准差 sigma、均值 0 的二维正态分布随机点
        /// </summary>
        public static Vector2 GenGaussianDistribution2D(float sigma) => new Vector2(RandomGaussian(0f, sigma), RandomGaussian(0f, sigma));

        /// <summary>
        /// 尺寸 size 的三维数组按 x、y、z 展平后 pos 的下标：x·Y·Z + y·Z + z（与地图方块数据同序）
        /// </summary>
        public static int Get3DArrayIndex(Vector3Int size, Vector3Int pos) => (pos.x * size.y + pos.y) * size.z + pos.z;

        public static int Get3DArrayIndex(Unity.Mathematics.int3 size, Unity.Mathematics.int3 pos) => (pos.x * size.y + pos.y) * size.z + pos.z;

        /// <summary>
        /// Get3DArrayIndex 的逆运算：下标 index 在尺寸 size 的三维数组中的位置
        /// </summary>
        public static Vector3Int Get3DArrayPos(Vector3Int size, int index)
        {
            int z = index % size.z;
            int rest = index / size.z;
            return new Vector3Int(rest / size.y, rest % size.y, z);
        }

        /// <summary>
        /// 射线 origin + dir·t 与过 planePoint、法线 planeNormal 的平面交点的 t；平行时为 0
        /// </summary>
        public static float RayIntersectPlane(Vector3 origin, Vector3 dir, Vector3 planePoint, Vector3 planeNormal)
        {
            float denom = Vector3.Dot(dir, planeNormal);
            if (Mathf.Abs(denom) < 1e-6f)
            {
                return 0f;
            }
            return Vector3.Dot(planePoint - origin, planeNormal) / denom;
        }

        /// <summary>
        /// 平滑的 max(0, x)：ln(1 + e^(a·x)) / a，a 越大越接近折线。如 x = 0、a = 3 时约 0.23
        /// </summary>
        public static float SoftPlus(float x, float a)
        {
            float ax = a * x;
            // For large a·x, ln(1 + e^ax) equals ax to float precision and e^ax would overflow.
            return ax > 20f ? x : Mathf.Log(1f + Mathf.Exp(ax)) / a;
        }

        /// <summary>
        /// value 在升序阈值表中的位置：落在第 i 与 i+1 个阈值之间时为 i 加上两者间的比例，
        /// 低于第一个为 0、高于最后一个为最后的下标。如阈值 0、10、20，值 15 得 1.5
        /// </summary>
        public static float ThresholdLevel(float value, IList<float> values)
        {
            if (values == null || values.Count == 0 || value <= values[0])
            {
                return 0f;
            }
            int last = values.Count - 1;
            if (value >= values[last])
            {
                return last;
            }
            for (int i = 0; i < last; i++)
            {
                if (value < values[i + 1])
                {
                    float span = values[i + 1] - values[i];
                    return span > 0 ? i + (value - values[i]) / span : i;
                }
            }
            return last;
        }

        /// <summary>
        /// 圆周上两个扇区（起始角、张角，单位度）的交集。交集可能分成两段：第一段的起始角与张角为
        /// (start1, length1)，第二段为 (start2, length2)，没有的段张角为 0。返回是否相交
        /// </summary>
        public static bool GetSectorIntersection(float startA, float widthA, float startB, float widthB,
            out float start1, out float length1, out float start2, out float length2)
        {
            start1 = length1 = start2 = length2 = 0f;
            widthA = Mathf.Clamp(widthA, 0f, 360f);
            widthB = Mathf.Clamp(widthB, 0f, 360f);
            // B is placed relative to A's start, so A covers [0, widthA].
            float offset = Mathf.Repeat(startB - startA, 360f);
            var arcs = new List<Vector2>(2);
            // B covers [offset, offset + widthB], possibly wrapping past 360 back to the start.
            AddOverlap(arcs, 0f, widthA, offset, Mathf.Min(offset + widthB, 360f));
            if (offset + widthB > 360f)
            {
                AddOverlap(arcs, 0f, widthA, 0f, offset + widthB - 360f);
            }
            if (arcs.Count > 0)
            {
                start1 = Mathf.Repeat(startA + arcs[0].x, 360f);
                length1 = arcs[0].y - arcs[0].x;
            }
            if (arcs.Count > 1)
            {
                start2 = Mathf.Repeat(startA + arcs[1].x, 360f);
                length2 = arcs[1].y - arcs[1].x;
            }
            return arcs.Count > 0;
        }

        private static void AddOverlap(List<Vector2> arcs, float a0, float a1, float b0, float b1)
        {
            float lo = Mathf.Max(a0, b0);
            float hi = Mathf.Min(a1, b1);
            if (hi > lo)
            {
                arcs.Add(new Vector2(lo, hi));
            }
        }

        /// <summary>
        /// 销毁全部子物体（帧末销毁；先移出父物体，使 childCount 立即归零）
        /// </summary>
        public static void DestoryAllChild(this Transform root)
        {
            if (!root)
            {
                return;
            }
            for (int i = root.childCount - 1; i >= 0; i--)
            {
                var child = root.GetChild(i);
                child.SetParent(null, false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static void DestoryAllChildImmediate(this Transform root)
        {
            if (!root)
            {
                return;
            }
            for (int i = root.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(root.GetChild(i).gameObject);
            }
        }
    }
}
