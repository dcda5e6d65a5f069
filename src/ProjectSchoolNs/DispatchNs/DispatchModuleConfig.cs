/*
 * Asset holding dispatch settings that DispatchModule reads in OnLoad: base speed, per-level task
 * limits, dispatcher behaviours, enemy schools for new archives, the unlock technology node and
 * the events to register.
 */
using CharacterBehaviour;
using FMODUnity;
using FrameworkNs.ConfigNs;
using Zennerix.DispatchSystem;
using Zennerix.School.Subject;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine;

namespace ProjectSchoolNs.DispatchNs
{
    [CreateAssetMenu(menuName = "DataTable/MiniGame/Dispatch/DispatchModuleConfig")]
    public class DispatchModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        /// <summary>
        /// 用于调试
        /// </summary>
        [Tooltip("用于调试")]
        public float baseSpeed = 3;

        /// <summary>
        /// Tasks whose target currently shows this event are left out of saves.
        /// </summary>
        public DispatchEventV2 discoverZoneEvent;

        //未发现区域
        public Color canDiscoverColor;

        //已发现区域
        public Color cannotDiscoverColor;

        public CharacterBehaviourGroupV2 DispatcherBlockBehaviour;

        public CharacterBehaviourGroupV2 DispatcherBackBehaviour;

        /// <summary>
        /// Archives older than Version1 unlock dispatch if this node is researched.
        /// </summary>
        public TechnologyNode unlockBigMapNode;

        // 敌对学校
        public FriendlySchool[] enemies;

        [EventRef]
        public string Audio_Unlock;
        [EventRef]
        public string Audio_Moving;
        [EventRef]
        public string Audio_EncounterEvent;
        [EventRef]
        public string Audio_End;

        /// <summary>
        /// Indexed by the technology main level, so it needs one entry for every reachable level.
        /// </summary>
        public int[] maxTaskCount;

        /// <summary>
        /// Each event must have a unique id; the module keeps the first event with a given id and
        /// logs any later one.
        /// </summary>
        public System.Collections.Generic.List<DispatchEventV2> DispatchEventV2s;
    }
}
