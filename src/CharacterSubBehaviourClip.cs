/*
 * Timeline clip asset that names the behaviour group to run. The CharacterSubBehaviourBehaviour
 * playable it creates reads the group's Id through clip.asset and takes one behaviour per agent.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using UnityEditor;
using UnityEngine.UIElements;
using CharacterBehaviour;
[System.Serializable]
public class CharacterSubBehaviourClip : CharacterClipBase
{
    public CharacterBehaviourGroupV2 behaviour;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterSubBehaviourBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
