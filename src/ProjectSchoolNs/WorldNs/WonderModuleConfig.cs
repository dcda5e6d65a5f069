/*
 * Map sub-module that tracks placed wonders and advances them. OnLoad maps course ids to wonder
 * configs using each config's course nodes. AddWonder and RemoveWonder keep the lookups by
 * organization id and by config in step, and OnUpdate advances building and cooldowns. The
 * oldWonderRecords, filled by Wonder.UpdateRecord, are kept through the map save.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CourseNs;
using UnityEngine;


namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/WonderModuleConfig")]
    public class WonderModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        #region Config

        public List<WonderConfig> WonderConfigs;

        #endregion Config
    }

    public class WonderSubModule : MapSubModule, IUpdatable
    {
        #region ConfigData

        private WonderModuleConfig config;

        #endregion ConfigData

        #region Data

        public readonly Dictionary<long, Wonder> orgDict = new Dictionary<long, Wonder>();
        public readonly Dictionary<WonderConfig, Wonder> configDict = new Dictionary<WonderConfig, Wonder>();
        public readonly Dictionary<long, WonderConfig> courseDict = new Dictionary<long, WonderConfig>();
        //记录没有被玩家捣毁的wonder的信息
        public readonly Dictionary<long, OldWonderRecord_PO> oldWonderRecords = new Dictionary<long, OldWonderRecord_PO>();

        #endregion Data

        #region Event

        public System.Action<Wonder> onWonderFinishCompletely;

        #endregion Event

        #region 初始化部分

        protected override void OnLoad()
        {
            base.OnLoad();
            config = GetConfig<WonderModuleConfig>();
            foreach (var wonderConfig in config.WonderConfigs)
            {
                // Each subject unlocked by the config's course nodes is looked up as a course, and
                // only facility-placed courses are mapped. A course unlocked by several configs
                // ends up mapped to the last one.
                foreach (var node in wonderConfig.courseNodes)
                {
                    foreach (var id in node.unlockContent.UnlockSubject)
                    {
                        Module<LessonModule>.Instance.TryGetCourse(id, out var course);
                        if (course.placeType != CoursePlaceType.facility) continue;

                        //对于课程内置wonder
                        courseDict[course.Id] = wonderConfig;
                    }
                }
            }
        }

        #endregion 初始化部分

        #region 功能部分

        public void AddWonder(Wonder wonder)
        {
            // Uses indexer assignment, so a second wonder with the same organization id or the
            // same config replaces the first.
            orgDict[wonder.organization.Id] = wonder;
            configDict[wonder.config] = wonder;
        }

        public void RemoveWonder(Wonder wonder)
        {
            // Removes by key, so only these two maps change; the wonder's entry in
            // oldWonderRecords stays.
            orgDict.Remove(wonder.organization.Id);
            configDict.Remove(wonder.config);
        }

        public void OnUpdate(float dt)
        {
            // No progress is made on zero or negative dt, or while time is resting or paused.
            if (dt <= 0) return;
            if (Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.IsRestOrPause)
            {
                return;
            }

            foreach (var wonder in orgDict.Values)
            {
                // Only wonders that are building advance, while every wonder's activity cooldown
                // runs.
                if (wonder.isBuilding)
                {
                    wonder.UpdateBuilding(dt);
                }
                wonder.UpdateActivityCoolDown(dt);
            }
        }

        #endregion 功能部分

        #region 保存和加载部分

        protected override void OnSaveToMapPO(PersistentNs.Map_PO mapPO)
        {
            var wonderPO = mapPO.wonder = new Wonder_PO();

            // Each record's orgID is set from its dictionary key before export, so loading can
            // rebuild the dictionary from the array alone.
            foreach (var po in oldWonderRecords)
            {
                po.Value.orgID = po.Key;
            }

            wonderPO.oldWonderRecords = oldWonderRecords.Values.ToArray();
        }

        protected override void OnLoadFromMapPO(PersistentNs.Map_PO mapPO)
        {
            var wonderPO = mapPO.wonder;
            // A map saved without wonder data leaves the records as they are.
            if (wonderPO == null) return;

            oldWonderRecords.AddRange(wonderPO.oldWonderRecords, x => x.orgID);
        }

        #endregion 保存和加载部分
    }

    //wonder的数据
    [System.Serializable]
    public class Wonder_PO
    {
        public OldWonderRecord_PO[] oldWonderRecords;
    }

    // 记录数据
    [System.Serializable]
    public class OldWonderRecord_PO
    {
        /// <summary>
        /// 组织ID
        /// </summary>
        [ProjectSchoolNs.OrganizationalNs.OrganizationSelector]
        public long orgID;

        /// <summary>
        /// 阶段
        /// </summary>
        public int stage;

        /// <summary>
        /// 是否正在建造
        /// </summary>
        public bool isBuilding;
    }
}
