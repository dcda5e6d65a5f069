/*
 * Wraps a PlayableDirector so that a timeline can be assigned and played on request, with
 * onPlayFinish raised when the director stops.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Zennerix.MissionSystem
{
    public class TimelineObjectAgent : MonoBehaviour
    {
        public PlayableDirector playableDirector;

        public Action onPlayFinish { get; internal set; }

        internal void SetData(TimelineAsset timeline)
        {
            playableDirector.playableAsset = timeline;
            playableDirector.playOnAwake = false;
            // The handler reads onPlayFinish at stop time, so the callback may be set after
            // SetData; each SetData call adds one more handler.
            playableDirector.stopped += current => { this.onPlayFinish?.Invoke(); };
        }

        internal void Play()
        {
            playableDirector.Play();
        }
    }
}
