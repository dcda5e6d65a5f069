/*
 * Asset data for one wonder: its build stages, each with a time and a price, and its activity's
 * cut scene, cost, effect, texts and cooldown.
 */
using FrameworkNs;
using Zennerix.MissionSystem;
using Zennerix.School.Subject;
using ProjectSchoolNs.SchoolNs;
using Sirenix.OdinInspector;
using UnityEngine;
using CharacterBehaviour;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/WonderConfig")]
    public class WonderConfig : SerializedScriptableObject
    {
        #region Config

        public Sprite post;
        public int level;
        public TechnologyNode[] courseNodes;
        public CharacterBehaviourGroupV2 teacherBehaviour, studentBehaviour;
        public WonderStage[] stages;
        /// <summary>
        /// The number of stages comes from the stages array, so Wonder's stage index runs up to
        /// this length.
        /// </summary>
        public int stageCount => stages.Length;

        #endregion Config
        public CutSceneV2 CutSceneObject;
        public CurrencyPacket wonderActivityCost;
        public CharacterEventEffect activityEffect;
        [I18nText] public I18nText activityName;
        [I18nText] public I18nText activityEndText;
        [Multiline(4)]
        public I18nText activityComment;
        /// <summary>
        /// Cooldown length, in the same units as the dt passed to Wonder.UpdateActivityCoolDown.
        /// </summary>
        public float activityCoolDownTime = 720f;
    }

    [System.Serializable]
    public class WonderStage
    {
        public float time;
        public CurrencyPacket price;
    }
}
