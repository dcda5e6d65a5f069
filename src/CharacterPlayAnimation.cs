/*
 * Timeline clip that plays one configured animation on its bound characters. On play it starts the
 * animation on each character, and can switch them to manual update. Each frame it writes the
 * animation id, speed and clip-local time onto every character. On pause each character goes back
 * to auto update.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using OdinSerializer;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class CharacterPlayAnimation : CharacterClipBase
{
    public PlayCharacterAnimation animationId;
    public Vector2                animationOffset;

    [Tooltip("仅用于考试")]
    public bool manualUpdate;
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour behaviour)
    {
        var playable = ScriptPlayable<CharacterPlayAnimationBehaviour>.Create(graph);
        behaviour = playable.GetBehaviour();
        return playable;
    }
}


[Serializable]
public class CharacterPlayAnimationBehaviour : CustomBehaviour
{
    private List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;

    private CharacterPlayAnimation clipAsset => (CharacterPlayAnimation)clip.asset;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var time = Convert.ToSingle(playable.GetTime());
        // With nothing bound the frame does nothing.
        if (bindingCharacters == null) return;
        for (int i = 0; i < bindingCharacters.Count; ++i)
        {
            bindingCharacters[i].animationID = clipAsset.animationId.Animation;
            bindingCharacters[i].animationSpeed = clipAsset.animationId.Speed;
            bindingCharacters[i].animationStarttime = 0;
            // Animation time equals clip-local time with start 0, so the animation begins from its
            // start when the clip does.
            bindingCharacters[i].CurAnimationTime = time;
        }
    }


    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (bindingCharacters == null)
            return;

        for (int i = 0; i < bindingCharacters.Count; ++i)
        {
            clipAsset.animationId.Play(bindingCharacters[i]);

            // Manual update is turned on only when the asset asks for it.
            if (clipAsset.manualUpdate)
            {
                bindingCharacters[i].animationMode = AnimationMode.ManualUpdate;
            }
        }
    }

    // 当Timeline移动到该片段末尾时调用
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (bindingCharacters != null)
        {
            for (int i = 0; i < bindingCharacters.Count; ++i)
            {
                // Auto update is restored on pause whether or not manualUpdate was set.
                bindingCharacters[i].animationMode = AnimationMode.AutoUpdate;
            }
        }
    }
}
