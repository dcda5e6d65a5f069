/*
 * Animates an actor's agents for a CharacterPlayAnimationV2 clip. On play it rolls a weighted
 * random entry from the clip's animation list for each agent, or marks the agent with -1 to use
 * the default animation; in auto-update mode it also starts that animation on the character. Each
 * frame in static-key mode, or in edit mode, it computes animation keys from clip time or from
 * unscaled real time and applies root motion. In other modes it recalculates auto-update
 * characters directly. It can register itself in the event circle's properties.
 */
using System;
using ActorFinder;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using OdinSerializer;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class CharacterPlayAnimationBehaviourV2 : CustomBehaviour
{
    /// <summary>
    /// Previous clip-time sample, used for the root-motion delta between frames.
    /// </summary>
    float                                               curTime;
    /// <summary>
    /// 0 marks "not started"; the first frame that needs real-time keys stores Time.unscaledTime
    /// here.
    /// </summary>
    public float                                        startTime;
    /// <summary>
    /// Per-agent index into clipAsset.animations, or -1 for the default animationId.
    /// </summary>
    int[]                                               AnimationID;
    public  CharacterPlayAnimationV2 clipAsset => (CharacterPlayAnimationV2)clip.asset;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // Edit mode always uses the key path, whatever the asset's mode.
        if (clipAsset.mode2 == AnimationMode.UseStaticKey || (!Application.isPlaying))
        {
            var last = curTime;
            curTime = Convert.ToSingle(playable.GetTime());
            var key = 0;
            if (clipAsset.useAgentTime)
            {
                // With useAgentTime the key comes from unscaled real time, e.g. start 12.0 and now
                // 12.5 give 0.5 s elapsed.
                if (startTime == 0)
                    startTime = Time.unscaledTime;
                key = clipAsset.animationId.animationConfig.CalcutaleAnimationKey(startTime, clipAsset.animationId.Speed, Time.unscaledTime, clipAsset.animationId.reverse, clipAsset.animationId.Offset);
            }
            else
                key = clipAsset.animationId.animationConfig.CalcutaleAnimationKey(0, clipAsset.animationId.Speed, curTime, clipAsset.animationId.reverse, clipAsset.animationId.Offset);

            if (currentActor?.agentList == null) return;

            foreach (var agent in currentActor.agentList)
            {
                var ani = clipAsset.animationId;
                // Agents whose index is past the array keep the default animation and key.
                if (agent.index < AnimationID.Length)
                {
                    var index = AnimationID[agent.index];
                    if (index != -1)
                    {
                        // key briefly holds the list index to choose the animation, then gets the
                        // computed key.
                        key = index;
                        ani = clipAsset.animations[key].animation;
                        if (clipAsset.useAgentTime)
                        {
                            // Each agent keeps its own start time, again with 0 as "not started".
                            if (agent.animationStartTime == 0)
                                agent.animationStartTime = Time.unscaledTime;
                            key = ani.animationConfig.CalcutaleAnimationKey(agent.animationStartTime, ani.Speed, Time.unscaledTime, ani.reverse, ani.Offset);
                        }
                        else
                            key = ani.animationConfig.CalcutaleAnimationKey(0, ani.Speed, curTime, ani.reverse, ani.Offset);
                    }
                }

                agent.animationKey = key;
                // Root motion works as in the seated-slot behaviour, but here always with reverse
                // off and offset 0.
                if (ani.UseRootMotion)
                {
                    if (agent.actor.getLayout == null && agent.actor.actorPoint)
                    {
                        var delta = ani.config.CalcDeltaPos(ani.animationConfig, 0, ani.Speed, last, curTime,false,0);
                        agent.actor.actorPoint.localPosition    += (agent.actor.actorPoint.localRotation * delta.ToVector3());
                        agent.actor.actorPoint.localEulerAngles += new Vector3(0, delta.w, 0);
                    }
                    else
                        agent.Offset = ani.config.CalcPos(ani.animationConfig, 0, ani.Speed, curTime,false,0);
                }
            }
        }
        else
        {
            // Outside static-key mode only AutoUpdate is handled; other modes leave characters
            // untouched.
            if (currentActor == null) return;
            for (var i = 0; i < currentActor.agentList.Count; ++i)
            {
                if (clipAsset.mode2 == AnimationMode.AutoUpdate && (currentActor.agentList[i].Character != null))
                {
                    var character = currentActor.agentList[i].Character;

                    character.animationMode = AnimationMode.AutoUpdate;
                    // Characters are recalculated at the current unscaled time.
                    CharacterModule.Instance.CharacterDrawSubModule.CalculateCharacterAnimation(character, Time.unscaledTime);
                }
            }
        }
    }


    /// <summary>
    /// Wraps the block's key calculation with reverse off and offset 0.
    /// </summary>
    private static int CalcutaleAnimationKey(CharacterAnimationConfig.AnimationBlock animation, float startTime, float speed, float curTime)
    {
        return animation.CalcutaleAnimationKey(startTime,speed, curTime,false,0);
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        currentEventCircle = currentGameObject.GetComponent<EventCircle.EventCircleInstanceV2>();
        base.OnBehaviourPlay(playable, info);
        // Resets curTime so the first root-motion delta starts at the current playable time.
        curTime = Convert.ToSingle(playable.GetTime());
        if (currentActor != null)
        {
            if (currentActor.agentList == null)
            {
                // The agent list is built on demand before it is sized below.
                currentActor.GenAgentList();
            }

            // One entry per agent, in agent list order.
            AnimationID = new int[currentActor.agentList.Count];
            for (int i = 0; i < currentActor.agentList.Count; i++)
            {
                if (clipAsset.animations != null)
                {
                    // Rolled once per play, so an agent keeps the same animation for the whole
                    // clip.
                    AnimationID[i] = GetRandomAnimation();
                }
                else
                    AnimationID[i] = -1;

                if (clipAsset.mode2 == AnimationMode.AutoUpdate)
                {
                    var animation = clipAsset.animationId;
                    if (AnimationID[i] != -1)
                        animation = clipAsset.animations[AnimationID[i]].animation;
                    // Play is called only when the character is not already on this animation, so
                    // a running animation is not restarted.
                    if (currentActor.agentList[i].Character != null && currentActor.agentList[i].Character.animationID != animation.Animation)
                    {
                        animation.Play(currentActor.agentList[i].Character);
                    }
                }
            }
        }


        if (clipAsset.SetInPorperty)
        {
            // Stores this behaviour under porpertyKey in the event circle's properties.
            currentEventCircle.porperty.SetPorperty(clipAsset.porpertyKey, this);
        }
    }
    /// <summary>
    /// Gathers each entry's probility into a weight array and returns the index
    /// ProbabilityTool.GetCurOne picks from it.
    /// </summary>
    int GetRandomAnimation()
    {
        var p = new float[clipAsset.animations.Count];
        for (int i = 0; i < clipAsset.animations.Count; i++)
        {
            p[i] = clipAsset.animations[i].probility;
        }
        return ProbabilityTool.GetCurOne(p);
    }
}
