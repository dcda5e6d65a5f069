/*
 * Timeline clip that sets every bound character's isDio flag to the clip asset's value on every
 * frame the clip is processed.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using OdinSerializer;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class CharacterIsDio : CharacterClipBase
{
    public  bool                       isDio;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour behaviour)
    {
        var playable = ScriptPlayable<CharacterIsDioBehaviour>.Create(graph);
        behaviour = playable.GetBehaviour();
        return playable;
    }
}

[Serializable]
public class CharacterIsDioBehaviour : CustomBehaviour
{
    private CharacterIsDio clipAsset => (CharacterIsDio)clip.asset;
    /// <summary>
    /// BindingData is read as the list of characters bound to this track.
    /// </summary>
    private List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        for (var i = 0; i < bindingCharacters.Count; i++)
        {
            // The play and pause hooks below are empty, so the value written here stays on the
            // characters after the clip ends.
            bindingCharacters[i].isDio = clipAsset.isDio;
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
    }
}
