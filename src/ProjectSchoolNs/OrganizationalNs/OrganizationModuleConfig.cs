/*
 * ScriptableObject config asset for the organization module, created from the editor's asset menu.
 * It lists the organization template paths and holds the fire schedule and the club unlock
 * technology node. It also holds the value/score pairs for building beauty and brightness, and a
 * classroom Class reference.
 */
using FrameworkNs.ConfigNs;
using Zennerix.School.Subject;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.ScheduleNs;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.OrganizationalNs
{
    [CreateAssetMenu(fileName = "OrganizationModuleConfig", menuName = "DataTable/Organization/OrganizationModuleConfig")]
    public class OrganizationModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        [System.Serializable]
        public struct ValueScore
        {
            public float Value;
            public int Score;
        }

        public List<OrganizationConfigPath> OrganizationTemplateConfigPaths = new();

        public Schedule FireSchedule;
        public TechnologyNode unlockClubTechnology;
        public ValueScore BuildingBeautifulScore;
        public ValueScore BuildingBrightnessScore;

        public Class classroom;
    }

}
