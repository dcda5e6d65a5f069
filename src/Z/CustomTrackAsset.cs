/*
 * Builds the playable for each clip on a custom track. It records the track and clip on the asset
 * and creates the asset's behaviour. It then gives that behaviour the clip and the bound object,
 * plus any binding data stored on the director's CustomTimeAssets under this track's name.
 */
using Cinemachine;
using Zennerix.Common;
using ProjectSchoolNs.CameraNs;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using EventCircle;

namespace Z
{
    [Serializable]
    public class CustomTrackAsset : TrackAsset
    {
        protected override Playable CreatePlayable(PlayableGraph graph, GameObject go, TimelineClip clip)
        {
            PlayableDirector director = graph.GetResolver() as PlayableDirector;
            CustomPlayableAsset asset = clip.asset as CustomPlayableAsset;
            asset.InitClip(this, clip);

            var scriptPlayable = asset.CreateClipBehaviour(graph, out CustomBehaviour behaviour);
            CustomTimeAssets timelineAssets = ((CustomTimeAssets)director.playableAsset);
            // Null when the bound object has no EventCircleInstanceV2.
            DynamicPorperty porperty = go.GetComponent<EventCircleInstanceV2>()?.porperty;

            behaviour.clip = clip;
            behaviour.currentGameObject = go;
            // Tracks without an entry keep the behaviour's default data; BindingKey is still set
            // to the track name.
            if (timelineAssets.bindingData != null && timelineAssets.bindingData.ContainsKey(name))
            {
                behaviour.SetData(name, timelineAssets.bindingData[name], go, clip, porperty);
            }
            behaviour.BindingKey = name;
            return scriptPlayable;
        }

    }
}
