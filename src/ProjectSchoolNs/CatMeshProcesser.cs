/*
 * Serialized holder for skinned mesh renderers and a GeoGroupConfig, with an index map and an
 * ignore list that start empty and can be filled but not replaced.
 */
using Zennerix;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.GPUInstanceNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace ProjectSchoolNs
{
    public class CatMeshProcesser : SerializedMonoBehaviour
    {
        public SkinnedMeshRenderer[] renderers;
        private SkinnedMeshRenderer renderer;
        public GeoGroupConfig config;

        readonly Dictionary<int, (int index, Transform trans)> IndexList = new();
        readonly List<int> ignoreList = new List<int>();
    }
}
