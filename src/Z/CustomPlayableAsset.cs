/*
 * Base for timeline clip assets whose behaviours are built by CustomTrackAsset instead of through
 * the timeline's own CreatePlayable. The track calls InitClip and then CreateClipBehaviour, and
 * CutsceneController passes itself in through InitCutsceneController at start-up. The generic form
 * builds a ScriptPlayable of the given behaviour type and hands the asset to that behaviour.
 */
using Zennerix;
using Zennerix.Common;
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using EventCircle;

namespace Z
{
    public abstract class CustomPlayableAsset : PlayableAsset
    {
        public CustomTrackAsset traskAsset { get; private set; }

        public TimelineClip curClip { get; private set; }

        public CutsceneController controller { get; private set; }

        internal void InitClip(CustomTrackAsset customTrackAsset, TimelineClip clip)
        {
            traskAsset = customTrackAsset;
            curClip = clip;
        }

        public virtual void InitCutsceneController(CutsceneController controller) {
            this.controller = controller;
        }

        /// <summary>
        /// Returns a null playable, so the asset produces nothing unless its track builds the
        /// behaviour through CreateClipBehaviour.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Null;
        }

        public abstract Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour);

    }

    public abstract class CustomPlayableAsset<T> : CustomPlayableAsset where T : CustomBehaviour, new()
    {
        public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
        {
            var playable = ScriptPlayable<T>.Create(graph);
            var behavior = playable.GetBehaviour();
            // The behaviour receives the asset before it is returned, so it can read the clip,
            // track and controller stored on the asset.
            behavior.InitAsset(this);
            customBehaviour = behavior;
            return playable;
        }
    }
}
