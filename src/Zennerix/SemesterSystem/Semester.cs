/*
 * Timeline asset that picks one of its StageTracks for a school level, by position among its
 * output tracks, and skips tracks of any other kind.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;

namespace Zennerix.SemesterSystem
{
    /// <summary>
    /// 一学年的日程：每个学校等级一条阶段轨道，按顺序排列
    /// </summary>
    public class Semester : TimelineAsset
    {
        /// <summary>
        /// 学校等级对应的阶段轨道；等级超出时用最后一条
        /// </summary>
        public StageTrack GetSemesterTrack(int schoolLv)
        {
            var tracks = new List<StageTrack>();
            foreach (var track in GetOutputTracks())
            {
                if (track is StageTrack stageTrack)
                {
                    tracks.Add(stageTrack);
                }
            }

            if (tracks.Count == 0)
            {
                return null;
            }

            // Example: with three stage tracks, level 1 gives the second, level 7 the third and
            // level -1 the first.
            return tracks[Mathf.Clamp(schoolLv, 0, tracks.Count - 1)];
        }
    }
}
