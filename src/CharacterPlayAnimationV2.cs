/*
 * Timeline clip asset that holds the settings for playing a character animation.
 * CreateClipBehaviour builds a CharacterPlayAnimationBehaviourV2 playable in the given graph and
 * returns its behaviour through the out parameter, so the caller can drive it.
 */
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEditor;
using UnityEngine.UIElements;
using Zennerix;
using EventCircle;
using FrameworkNs;
using Zennerix.CharacterSystem;

[System.Serializable]
public class CharacterPlayAnimationV2 : CharacterClipBase
{
    public bool SetInPorperty;
    public string porpertyKey;
    public PlayCharacterAnimation animationId;
    public List<AnimationRandomData> animations;
    public AnimationMode mode2= AnimationMode.UseStaticKey;
    public bool useAgentTime;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterPlayAnimationBehaviourV2>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }

    /// <summary>
    /// Serializable entry of the animations list that pairs one animation with a float weight.
    /// </summary>
    [System.Serializable]
    public class AnimationRandomData{
        public float probility;
        public PlayCharacterAnimation animation;
    }
}
