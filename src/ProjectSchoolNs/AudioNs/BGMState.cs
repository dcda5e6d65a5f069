/*
 * Background music stage numbers with gaps between the explicit values; CutScenes_1 follows
 * CutScenes implicitly, so it is 202.
 */
using ProjectSchoolNs;

namespace ProjectSchoolNs.AudioNs
{
    public enum BGMState
    {
        Mute = 0,
        [EnumLabel("剧情模式BGM播放阶段编号")] CutScenes = 201,
        [EnumLabel("剧情模式BGM播放阶段编号")] CutScenes_1,
        [EnumLabel("随便你的游戏模式-静默播放阶段编号")] GamePlay_Mute = 502,
        [EnumLabel("随便你的游戏模式-季节音乐")] GamePlay_Season = 503,
    }
}
