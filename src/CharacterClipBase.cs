/*
 * Base clip asset for the character track. Used as is, it creates a CharacterMoveBehaviour
 * playable; the subclasses override CreateClipBehaviour to create their own behaviour.
 */
using System;
using UnityEngine.Playables;
using UnityEngine.Scripting;

[Serializable]
public class CharacterClipBase : Z.CustomPlayableAsset
{
    /// <summary>
    /// 创建行为
    /// </summary>
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterMoveBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
