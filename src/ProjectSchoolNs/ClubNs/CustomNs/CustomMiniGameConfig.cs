/*
 * Holds the custom club's mini-game settings, adding the event-circle instance used for training;
 * CustomClub loads it from the config manager in OnInit.
 */
using EventCircle;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.CustomNs
{
    /// <summary>
    /// 自定义社团小游戏配置
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MiniGame/CustomMiniGameConfig", fileName = "CustomMiniGameConfig")]
    public class CustomMiniGameConfig : ClubMiniGameConfig
    {
        public EventCircleInstanceV2 TrainEventCircle;
    }
}
