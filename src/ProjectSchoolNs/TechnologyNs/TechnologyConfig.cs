/*
 * Config asset holding the main and sub technology graphs, a Schedule, and simple function blocks
 * that each have a unique id, a localized name, an icon and a description. TechnologyFunction
 * holds an id together with a level that the inspector limits to 0–3.
 */
using System;
using FrameworkNs;
using Zennerix.School.Subject;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;

namespace ProjectSchoolNs.TechnologyNs
{
    [CreateAssetMenu(fileName = "TechnologyConfig", menuName = "DataTable/Technology/TechnologyConfig")]
    public class TechnologyConfig : ScriptableObject
    {
        public TechnologyGraph MainTechnology;

        public TechnologyGraph[] SubTechnologies;

        public Schedule schedule;

        /// <summary>
        /// 用于简单的功能展示，例如：解锁图层，解锁XX功能
        /// </summary>
        public TechnologyFunctionBlock[] functionBlocks;
    }
        
    [Serializable]
    [I18nText]
    public class TechnologyFunctionBlock
    {
        [UniqueId()] public long id;
        public I18nText nameI18n;
        public Sprite icon;
        [Multiline(3)] public I18nText desciptionI18n;
    }
}

namespace ProjectSchoolNs.TechnologyNs
{
    [Serializable]
    public class TechnologyFunction
    {
        public long id;

        //解锁等级，1开始,这个是-1的[0,3) 
        [Range(0, 3)] public int level;
    }
}
