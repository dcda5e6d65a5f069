/*
 * Timeline clip asset that holds a shadow distance. The CutsceneShadowDistanceBehaviour it creates
 * writes this value into the active render pipeline asset when the clip starts.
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
using ProjectSchoolNs;
using UnityEngine.Rendering.Universal;
[System.Serializable]
public class CutsceneShadowDistance : CharacterClipBase
{
    public float ShadowDistance;
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CutsceneShadowDistanceBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
