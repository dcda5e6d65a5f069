/*
 * Moves an actor's anchor point along a point path over the clip's duration, rather than moving
 * characters one by one. Each frame, clip time becomes path progress, and the position and facing
 * are sampled in the game object's space and written to the actor point. The same animation key
 * goes to the agents that qualify, and their characters are switched to static-key mode.
 * ResvrseDir flips the facing. ForceSetCharacterPositionOnStart places the actor at the path start
 * when the clip begins playing.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using OdinSerializer;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class CharacterMoveV2 : CharacterClipBase
{
    public PointsPathUtils.PointsPath path;

    /// <summary>
    /// Changes only the facing computed from the path; positions are sampled the same way in both
    /// cases.
    /// </summary>
    public bool ResvrseDir = false;
    public PlayCharacterAnimation animationId;

    public bool ForceSetCharacterPositionOnStart;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour behaviour)
    {
        var playable = ScriptPlayable<CharacterMoveBehaviourV2>.Create(graph);
        behaviour = playable.GetBehaviour();
        return playable;
    }
}

[Serializable]
[ExecuteInEditMode]
public class CharacterMoveBehaviourV2 : CustomBehaviour
{
    private float lastTime;
    private CharacterMoveV2 clipAsset => (CharacterMoveV2)clip.asset;
    private List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var time = Convert.ToSingle(playable.GetTime());
        // Normalized progress through the clip, e.g. 2 s into a 4 s clip gives 0.5.
        var preUpdateTime = time / Convert.ToSingle(clip.end - clip.start);
        var pos = currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(preUpdateTime));
        var q = Quaternion.identity;
        // Below 0.99 the heading looks 0.01 ahead; at the end it looks from 0.01 behind so
        // sampling never goes past 1.
        if (preUpdateTime < 0.99f)
        {
            var next = currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(preUpdateTime + 0.01f));
            // ResvrseDir flips the heading here and at the end of the path.
            if (clipAsset.ResvrseDir)
                q = Quaternion.LookRotation(pos - next, Vector3.up);
            else
                q = Quaternion.LookRotation(next - pos, Vector3.up);
            
        }
        else
        {
            var lastPos = currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(preUpdateTime - 0.01f));
            if (clipAsset.ResvrseDir)
                q = Quaternion.LookRotation(lastPos - pos, Vector3.up);
            else
                q = Quaternion.LookRotation(pos - lastPos, Vector3.up);
        }

        // One key for all agents, taken from clip-local time with start 0.
        var key = clipAsset.animationId.animationConfig.CalcutaleAnimationKey(0, clipAsset.animationId.Speed, time, clipAsset.animationId.reverse,  clipAsset.animationId.Offset);

        if (currentActor != null)
        {
            // Position and rotation go to the actor point, not to the characters.
            currentActor.actorPoint.position = pos;
            currentActor.actorPoint.rotation = q;
            foreach (var agent in currentActor.agentList)
            {
                // && binds tighter than ||, so this reads (circle present and fake actor) or agent
                // waiting or edit mode.
                if (currentEventCircle != null && currentEventCircle.useFakeActor || agent.state == ActorFinder.ActorCharacterAgentState.waiting || !Application.isPlaying)
                {
                    agent.animationKey = key;

                    if (agent.Character != null)
                    {
                        // Only characters that exist are switched to static-key mode alongside the
                        // key above.
                        agent.Character.animationMode = AnimationMode.UseStaticKey;
                    }
                }
            }
        }
    }
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        // The event circle is looked up on this game object before the base play handler runs.
        currentEventCircle = currentGameObject.GetComponent<EventCircle.EventCircleInstanceV2>();
        base.OnBehaviourPlay(playable, info);

        if (clipAsset.ForceSetCharacterPositionOnStart)
        {
            // Start pose is the path point at progress 0, facing toward the point at 0.01, or away
            // from it when reversed.
            var pos = currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(0));
            var nextPos = currentGameObject.transform.localToWorldMatrix.MultiplyPoint(clipAsset.path.GetPointInPaths(0.01f));
            var q = Quaternion.identity;

            if (clipAsset.ResvrseDir)
                q = Quaternion.LookRotation(pos - nextPos, Vector3.up);
            else
                q = Quaternion.LookRotation(nextPos - pos, Vector3.up);

            // Only applied when an actor is bound.
            if (currentActor != null)
            {
                // The forced start pose is written to the actor point, the same target
                // ProcessFrame uses.
                currentActor.actorPoint.position = pos;
                currentActor.actorPoint.rotation = q;
            }
        }
    }

    // 当Timeline移动到该片段末尾时调用
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        var time = playable.GetTime();
    }
}
