/*
 * Timeline clip asset with two flags, one for character visibility and one for the character
 * mark's visibility. It creates the CharacterVisableBehaviour that applies these flags to the
 * actor's agents.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UIElements;
using CharacterBehaviour;
using Zennerix;
using EventCircle;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.CharacterSystem;
[System.Serializable]
public class CharacterVisable : CharacterClipBase
{
    public bool setVisable;
    public bool setMarkVisable;
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterVisableBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
