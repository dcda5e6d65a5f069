/*
 * Adds logic clips that steer a cutscene's playhead from the controller's integer variables. Mark
 * clips only name a spot on the track. When playback leaves a loop region, it jumps back to the
 * region's start unless the leave condition holds. Transition regions, and loop regions with
 * transitonToMark set, jump to the start or end of a named mark clip while their condition holds.
 * Conditions bind to TimelineVariable objects when their clip starts playing, and every jump goes
 * through CutsceneController.SetTime.
 */
using Zennerix.Common;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Z
{
    /// <summary>
    /// An inclusive range test on one named controller variable.
    /// </summary>
    [Serializable]
    public class Condition
    {      
        /// <summary>
        /// 关联的TimelineVariable
        /// </summary>
        [NonSerialized]
        public TimelineVariable variable;
        /// <summary>
        /// 在timeline中保存的值
        /// </summary>
        public string variableName;
        public int minValue;
        public int maxValue;

        public bool IsValid
        {
            get
            {
                // An empty name marks the condition as unused.
                return !string.IsNullOrEmpty(variableName);
            }
        }

        public bool IsInRange()
        {
            // False until InitVariable has found the variable. With minValue 1 and maxValue 3,
            // values 1 to 3 pass and 4 fails.
            return variable != null && (variable.value >= minValue && variable.value <= maxValue);
        }

        public override string ToString()
        {
            return string.Format("<{0}> ({1}-{2})", variableName, minValue, maxValue);
        }

        public void InitVariable(CutsceneController controller)
        {
            // Leaves variable null when the controller has no variable of that name.
            variable = controller.GetVariable(variableName);
        }

    }

    public class LogicAsset : CustomPlayableAsset<LogicBehaviour>
    {
        /// <summary>
        /// clipType decides which of the grouped fields below the behaviour reads.
        /// </summary>
        public LogicClipType clipType;

        #region Mark

        public string markName;
        #endregion

        #region Loop
        public Condition leaveLoopCondition;
        #endregion

        #region LoopToMark With Transition
        public bool transitonToMark;
        public string markNameForTransition;
        public RegionPoint markRegionPoint;
        #endregion

        #region Transition

        public Condition transitionCondition;
        #endregion
    }

    [Serializable]
    public class LogicBehaviour : CustomBehaviour
    {

        private LogicAsset _logicAsset;
        public override void InitAsset(PlayableAsset asset)
        {
            base.InitAsset(asset);
            _logicAsset = asset as LogicAsset;
        }

        #region Region

        /// <summary>
        /// Acts only when the clip starts playing at full weight. Region clips bind their condition
        /// here, so a condition stays unbound until its clip is reached, and a Paused clip pauses
        /// the whole director.
        /// </summary>
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (info.effectivePlayState == PlayState.Playing && info.weight >= 1f)
            {
                switch (_logicAsset.clipType)
                {
                    case LogicClipType.Mark:
                        break;
                    case LogicClipType.LoopRegion:
                        _logicAsset.leaveLoopCondition.InitVariable(_logicAsset.controller);
                        break;
                    case LogicClipType.TransitonRegion:
                        _logicAsset.transitionCondition.InitVariable(_logicAsset.controller);
                        break;
                    case LogicClipType.Paused:
                        _logicAsset.controller.Pause();
                        break;
                    default:
                        break;

                }
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            double time = playable.GetTime();
            // Handles leaving a clip: weight 0 with a local time above 0 means the clip actually
            // ran. While the director still plays, a loop region sends the playhead back to its
            // own start unless a valid leave condition is in range, so a region with an empty
            // condition loops on every exit.
            if (info.effectivePlayState == PlayState.Paused && info.weight <= 0)
            {
                if (time > 0)
                {
                    if (!_logicAsset.controller)
                    {
                        return;
                    }
                    if (_logicAsset.controller.state == PlayState.Playing)
                    {
                        if (_logicAsset.clipType == LogicClipType.LoopRegion)
                        {
                            if (!_logicAsset.leaveLoopCondition.IsValid || !_logicAsset.leaveLoopCondition.IsInRange())
                            {
                                _logicAsset.controller.SetTime(_logicAsset.curClip.start);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Checked on every playing frame, so the jump happens on the first frame the condition
        /// holds rather than at the clip's end.
        /// </summary>
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (info.effectivePlayState == PlayState.Playing)
            {
                if (!_logicAsset.controller)
                {
                    return;
                }

                Condition condition = null;
                if (_logicAsset.clipType == LogicClipType.TransitonRegion)
                {
                    condition = _logicAsset.transitionCondition;
                    
                }
                else if (_logicAsset.clipType == LogicClipType.LoopRegion)
                {
                    // A loop region jumps to a mark only when transitonToMark is set; otherwise it
                    // just loops.
                    if (_logicAsset.transitonToMark)
                        condition = _logicAsset.leaveLoopCondition;
                }

                // Without markNameForTransition no jump is tried for either region type.
                if (condition != null && !string.IsNullOrEmpty(_logicAsset.markNameForTransition))
                {
                    if (condition.IsValid && condition.IsInRange())
                    {
                        TimelineClip markClip = (_logicAsset.traskAsset as LogicTrackAsset).FindMarkClipByName(_logicAsset.markNameForTransition);
                        if (markClip == null)
                        {
                            Debug.LogErrorFormat("Cant find Mark:{0} !", _logicAsset.markNameForTransition);
                            return;
                        }
                        // markRegionPoint picks the mark clip's start or end as the target time.
                        double time = _logicAsset.markRegionPoint == RegionPoint.Start ? markClip.start : markClip.end;
                        _logicAsset.controller.SetTime(time);
                    }
                }

            }
        }
    }


    [Serializable]
    [TrackColor(0.5f, 0.8f, 0.5f)]
    [TrackClipType(typeof(LogicAsset))]
    public class LogicTrackAsset : CustomTrackAsset
    {
        /// <summary>
        /// Returns the first Mark clip on this track with the given name, scanning clips in stored
        /// order, or null when there is none.
        /// </summary>
        public TimelineClip FindMarkClipByName(string markName)
        {
            foreach (var clip in m_Clips)
            {
                LogicAsset asset = clip.asset as LogicAsset;
                if (asset.clipType == LogicClipType.Mark)
                {
                    if (asset.markName == markName)
                    {
                        return clip;
                    }
                }
            }
            return null;
        }
    }
}
