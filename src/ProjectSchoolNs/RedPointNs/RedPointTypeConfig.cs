/*
 * Defines a red point type whose TypeId is always 1, and a config asset holding per-type entries
 * that pair a RedPointType with an icon and a priority.
 */
using System;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.RedPointNs
{
    public class NumberRedPoint :FrameworkNs.RedPointNs.IRedPoint
    {
        public int TypeId => 1;
    }
        
    [CreateAssetMenu(menuName = "DataTable/System/RedPointConfig", fileName = "RedPointConfig")]
    public class RedPointConfig : ScriptableObject,IConfig
    {
        public RedPointTypeConfig[] RedPointTypeConfigs;
    }

    [Serializable]
    public class RedPointTypeConfig
    {
        public RedPointType Type;
        public Sprite Icon;
        public int Priority;
    }
}
