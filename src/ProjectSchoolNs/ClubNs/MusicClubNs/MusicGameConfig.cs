/*
 * Holds the music club mini-game settings; JobInstrumentalTypeMap is searched by instrument type
 * when strategy positions are given jobs, alongside a strategy category, strategy-instrument map
 * and judgment config.
 */
using UnityEngine;
using ProjectSchoolNs.CharacterNs.MassesNs;

namespace ProjectSchoolNs.ClubNs.MusicClubNs
{
    /// <summary>
    /// 音乐社团小游戏配置
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MiniGame/MusicGameConfig", fileName = "MusicGameConfig")]
    public class MusicGameConfig : ClubMiniGameConfig
    {
        public JobInstrumentalTypeMap[] JobInstrumentalTypeMap;

        public ClubStrategyCategory ClubStrategyCategory;

        public StrategyInstrumentalTypeMap[] StrategyInstrumentalTypeMap;
        public MassesConfig Judgment;

    }
}
