/*
 * ScriptableObject holding shared settings that several modules read, created from the DataTable
 * asset menu. Fields are grouped in the inspector by Header into schedule timelines, president and
 * assistant entries, event cooldowns, satisfaction modifiers and map options. The values are plain
 * data; nothing here checks or transforms them.
 */
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using UnityEngine;
using UnityEngine.Timeline;
using Zennerix.CharacterSystem;
using Zennerix.Procedural;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 各模块共用的配置：各类角色的日程、校长与助理、事件冷却、座位不足的满意度修正、地块边界图形等
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/CommonModuleConfig")]
    public class CommonModuleConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// Base schedule timelines, one per character kind, plus the class subject and school time
        /// interval timelines.
        /// </summary>
        [Header("日程")]
        public TimelineAsset StudentScheduleBase;
        public TimelineAsset StaffScheduleBase;
        public TimelineAsset PresidentScheduleBase;
        public TimelineAsset AssistantScheduleBase;
        public TimelineAsset ClassSubjectSchedule;
        public TimelineAsset SchoolTimeIntervalConfig;

        /// <summary>
        /// 默认的晨会课程
        /// </summary>
        public long DefaultMatin;

        [Header("角色")]
        public string SchoolPresident;
        public string PresidentAssets;
        public string AssistantAssets;

        /// <summary>
        /// One cooldown per event kind.
        /// </summary>
        [Header("事件圈冷却")]
        public float worriedCoolDown;
        public float bullyCoolDown;
        public float emergencyCoolDown;
        public float festivalCoolDown;

        [Header("满意度")]
        public SatisfactionModifyerConfig noOrganizationSeatModifier;
        public SatisfactionModifyerConfig noClassSeatModifier;
        /// <summary>
        /// Unlike the two fields above, this is a selector rather than a single modifier config.
        /// </summary>
        public SatisfactionModifyerSelecter addWhenFriendDrop;

        [Header("地图")]
        /// <summary>
        /// 按住多久开始拖拽地图（秒）
        /// </summary>
        public float MapDragTime = 0.2f;
        public ProceduralGraph boundGraph;
        public ProceduralGraph boundWallGraph;
        public GameObject LandSellMark;

        /// <summary>
        /// 学校商店的购物行为
        /// </summary>
        public CharacterBehaviour.CharacterBehaviourGroupV2 schoolShopBehaviour;
    }
}
