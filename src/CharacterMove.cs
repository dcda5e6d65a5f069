/*
 * Moves bound characters along a point path over the length of the clip. Each frame, clip time is
 * turned into path progress and the sampled local point is moved to world space by the game
 * object's transform. Heading comes from a point slightly ahead, or slightly behind near the end.
 * In edit mode it only draws a marker. In play mode it drives the animation by clip time: the
 * first frame snaps position and rotation, and later frames ease toward them. Play switches
 * characters to manual animation update, and pause restores auto update and can play an end
 * animation.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using OdinSerializer;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class CharacterMove : CharacterClipBase
{
    public PointsPathUtils.PointsPath path;

    public PlayCharacterAnimation animationId;

    public bool PlayEndAnimation;

    public PlayCharacterAnimation EndAnimation;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour behaviour)
    {
        var playable = ScriptPlayable<CharacterMoveBehaviour>.Create(graph);
        behaviour = playable.GetBehaviour();
        return playable;
    }
}

[Serializable]
[ExecuteInEditMode]
public class CharacterMoveBehaviour : CustomBehaviour
{
    /// <summary>
    /// Lerp factor per second of unscaled time, e.g. at a 0.016 s frame t = 0.16, closing 16% of
    /// the remaining gap that frame.
    /// </summary>
    private float LerpSpeed = 10;

    private bool firstTime = true;

    private CharacterMove clipAsset => (CharacterMove)clip.asset;
    private List<Zennerix.CharacterSystem.CharacterEntity> bindingCharacters => (List<Zennerix.CharacterSystem.CharacterEntity>)BindingData;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var time = Convert.ToSingle(playable.GetTime());
        
        // Normalized path progress, e.g. 1.5 s into a 3 s clip gives 0.5.
        var preUpdateTime = time / Convert.ToSingle(clip.end - clip.start);
        var pos = currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(preUpdateTime));
        var angle = -1f;

        // Near the end a look-ahead of 0.01 would pass 1, so the heading is taken from the point
        // 0.01 behind toward the current one.
        if (preUpdateTime < 0.99f)
        {
            angle = Quaternion.LookRotation(currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(preUpdateTime + 0.01f)) - pos, Vector3.up).eulerAngles.y;
        }
        else
        {
            var lastPos = currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(preUpdateTime - 0.01f));
            angle = Quaternion.LookRotation(pos - lastPos, Vector3.up).eulerAngles.y;
        }

        // Edit mode only draws a one-unit vertical line at the path point and leaves characters
        // untouched.
        if (!Application.isPlaying)
        {
            Debug.DrawLine(pos, pos + Vector3.up);
            return;
        }

        for (int i = 0; i < bindingCharacters.Count; ++i)
        {
            bindingCharacters[i].animationID = clipAsset.animationId.Animation;
            bindingCharacters[i].animationSpeed = clipAsset.animationId.Speed;
            bindingCharacters[i].animationStarttime = 0;
            // Animation time follows clip time because OnBehaviourPlay put the characters in
            // manual update mode.
            bindingCharacters[i].CurAnimationTime = time;

            // The first frame snaps to the path so a character does not ease in from wherever it
            // was standing.
            if (firstTime)
            {
                bindingCharacters[i].SetPosition(pos);
                bindingCharacters[i].SetRotation(angle);
            }
            else
            {
                bindingCharacters[i].SetPosition(Vector3.Lerp(bindingCharacters[i].Position, pos, Time.unscaledDeltaTime * LerpSpeed));
                // Yaw values wrap at 360, e.g. 355 against 5 differ by 350; lerping would spin the
                // long way round, so large gaps snap instead.
                if(Mathf.Abs( bindingCharacters[i].RotationY - angle) > 300)
                    bindingCharacters[i].SetRotation(angle);
                else
                    bindingCharacters[i].SetRotation(Mathf.Lerp(bindingCharacters[i].RotationY, angle, Time.unscaledDeltaTime * LerpSpeed));
            }
        }

        firstTime = false;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (bindingCharacters == null)
            return;

        for (int i = 0; i < bindingCharacters.Count; ++i)
        {
            bindingCharacters[i].animationMode = AnimationMode.ManualUpdate;
        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (bindingCharacters == null)
            return;

        for (int i = 0; i < bindingCharacters.Count; ++i)
        {
            bindingCharacters[i].animationMode = AnimationMode.AutoUpdate;

            // The end animation is started for each character after auto update is restored.
            if (clipAsset.PlayEndAnimation)
            {
                clipAsset.EndAnimation.Play(bindingCharacters[i]);
            }
        }
    }
}
