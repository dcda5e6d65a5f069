/*
 * Config asset that InfluenceModule loads through ConfigMgr. It holds one talk block per influence
 * rank, the director event added at the very-low rank, five ratio values that are copied into the
 * module at load, and InfluenceRange. InfluenceRange.x maps to ratio 0 and y maps to ratio 1.
 */
using UnityEngine;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.InfluenceNs
{
    [CreateAssetMenu(menuName = "DataTable/GamePlay/InfluenceConfig",fileName = "InfluenceConfig")]
    public class InfluenceConfig : SerializedScriptableObject, IConfig
    {

        public TalkModule.TalkBlock talkByInfluenceVeryGood;
        public TalkModule.TalkBlock talkByInfluenceGood;
        public TalkModule.TalkBlock talkByInfluenceNormal;
        public TalkModule.TalkBlock talkByInfluenceBad;
        public TalkModule.TalkBlock talkByInfluenceVeryBad;

        [Header("触发导演系统事件")]
        public DirectorEvent directorEventBad;

        public float studntRato = 2;
        public float teacherRato = 2;
        public float facilityRato = 2;
        public float calssHoldRato = 2;
        public float schoolLevelRato = 2;

        public Vector2 InfluenceRange = new Vector2(-100, 100);
    }
}
