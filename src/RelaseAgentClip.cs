/*
 * Timeline clip asset that creates RelaseAgentBehaviour. closeActorFinder tells that behaviour to
 * also set the actor's canNotFind flag after it releases the agents.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;

[System.Serializable]
public class RelaseAgentClip : CharacterClipBase
{
    public bool closeActorFinder;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<RelaseAgentBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
