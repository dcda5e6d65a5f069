/*
 * Data for one clip on a ScheduleEventTrack: EvaluateEvent invokes EnterGroup and EnterEvent at
 * its start tick and ExitGroup and ExitEvent at its end tick.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Zennerix.ScheduleSystem;
using System;
using CharacterBehaviour;
using Zennerix.CharacterSystem;
using Zennerix;

namespace ProjectSchoolNs.ScheduleNs
{
    [Serializable]
    public class ScheduleBlockEventAsset : SSPlayableAsset
    {
        public string BlockName;
        public EventGroup EnterGroup;
        public OrganizationEvent EnterEvent;
        public EventGroup ExitGroup;
        public OrganizationEvent ExitEvent;

        /// <summary>
        /// Creates an empty playable; the fields are read directly from the clip.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            return Playable.Create(graph, 0);
        }
    }
}
