/*
 * Unity asset holding designer data on target majors: majors kept in groups, per-category arrays
 * of threshold and factor pairs, and a maxStudy array. GetAllTargetMajorItem flattens every group
 * that has items into a caller's dictionary keyed by item id.
 */
using FrameworkNs.ConfigNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.MajorNs
{
    [CreateAssetMenu(fileName ="TargetMajorConfig", menuName ="DataTable/Character/TargetMajorConfig")]
    public class TargetMajorConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public int[] maxStudy;

        [System.Serializable]
        private class TargetMajorGroup
        {
            [I18nText]
            public List<TargetMajorItem> items = new List<TargetMajorItem>();
        }

        /// <summary>
        /// 根据需求将各类专业的类别加成取整理成数组
        /// 方便查询
        /// </summary>
        [System.Serializable]
        private class MajorCategoryFactorArray
        {
            public MajorCategoryFactorThreshold[] thresholds;
        }

        /// <summary>
        /// 类别加成起始值到阈值
        /// </summary>
        [System.Serializable]
        private class MajorCategoryFactorThreshold
        {
            public float min;
            public float factor;
        }
        [I18nText]
        [UnityEngine.SerializeField]
        private List<TargetMajorGroup> groups = new List<TargetMajorGroup>();
        [UnityEngine.SerializeField]
        private MajorCategoryFactorArray[] categoryFactors;

        public void GetAllTargetMajorItem(Dictionary<int, TargetMajorItem> dict)
        {
            // A null group list leaves the caller's dictionary untouched; groups whose item list
            // is null are skipped below.
            if (groups == null)
            {
                return ;
            }
            foreach (var item in groups.Where(t => t.items != null).SelectMany(t=> t.items))
            {
                // TryAdd keeps the first item for each id; a later duplicate, or an item whose id
                // the caller's dictionary already held, is logged and dropped.
                if (!dict.TryAdd(item.id, item))
                {
                    UnityEngine.Debug.LogError($"专业id重复 {item.id}");
                }
            }
        }
    }
}
