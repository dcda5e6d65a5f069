/*
 * Config asset that holds the student recruit condition list and the commuting conditions.
 * FormerlySerializedAs lets data saved under the old field name load into config.
 */
using FrameworkNs.ConfigNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.Core.GameLoop
{
    [UnityEngine.CreateAssetMenu(menuName = "DataTable/GamePlay/RecruitConditionConfig")]
    public class RecruitConditionConfig : SerializedScriptableObject, IConfig
    {
        [FormerlySerializedAs("StudentRecruitConditionConfigListV2")]
        public List<SchoolLoopConfig.StudentRecruitConditionConfigV2> config;
        public CommutingConditionConfig[] commutingConditions;
    }
}
