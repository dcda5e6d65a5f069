using FrameworkNs;
using Sirenix.OdinInspector;
using System;

#if UNITY_EDITOR
using System.Reflection;
using UnityEditor;
using Sirenix.Utilities;
using Sirenix.Serialization;
#endif

namespace ProjectSchoolNs.MissionNs
{
    [System.Serializable]
    public abstract class MissionUpgrade : IMissionUpgrade
    {
        public abstract void Upgrade();
    }

    [System.Serializable]
    public class NewUniqueMission : MissionUpgrade
    {
        [MissionSelector]
        [UnityEngine.SerializeField]
        private long missionId;

        public override void Upgrade()
        {
            // 已经完成的任务不再开启
            if (Module<MissionModule>.Instance.IsCompletedMission(missionId))
            {
                return;
            }

            // 已经开启的任务不重复开启
            if (Module<MissionModule>.Instance.IsOpenedOrActivedMissionById(missionId))
            {
                return;
            }

            Module<MissionModule>.Instance.OpenGraphMission(missionId);
        }
    }
}
