/*
 * Holds the saved state of one mission instance in the world: a numeric instance id and its
 * MissionState, kept in fields Unity serializes and exposed through read-write properties.
 */
#nullable enable
using System;
using System.Numerics;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.MissionNs
{
    /// <summary>
    /// 世界中任务实例的状态数据，用于持久化保存
    /// </summary>
    [Serializable]
    public class MissionStateData : IMissionStateData
    {
        [SerializeField] protected long instanceId;
        [SerializeField] protected MissionState state;
        
        public long InstanceId
        {
            get => instanceId;
            set => instanceId = value;
        }
        public MissionState State
        {
            get => state;
            set => state = value;
        }
    }
}
