/*
 * Holds the per-minigame assets as a ScriptableObject: the prepare and ambience audio events, the
 * pre-match planning and match UI prefabs, a background music flag, state objects and the result
 * display type.
 */
using ProjectSchoolNs.UINs;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// minigame的配置文件
    /// </summary>
    public abstract class ClubMiniGameConfig : ScriptableObject, IConfig
    {
        [EventRef]
        public string PrepareEvent; 
        
        public ClubAudioEvent AmbienceEvent;
        
        /// <summary>
        /// 比赛前布置界面
        /// </summary>
        public UIPanelBase MatchPlanPanelPrefab;

        /// <summary>
        /// 比赛界面
        /// </summary>
        public GameObject MatchPanelPrefab;
        
        /// <summary>
        /// Defaults to true for newly created assets.
        /// </summary>
        public bool PlayBGM = true;

        public GameObject[] MatchStates;
        
        /// <summary>
        /// 比赛结果的显示方式
        /// </summary>
        public ClubMatchResultDisplayType ResultDisplayType;
    }
}
