/*
 * Seats an actor's agents at interactive furniture slots while a timeline clip plays, and drives
 * their animation from the clip's time. Each frame it first tries to give a slot to every agent
 * that has none yet. A student in a club uses their club slot when the clip is a furniture train;
 * otherwise the agent gets the nearest free slot of the clip's slot type. Every seated entry is
 * then pinned to its slot's transform and animated by key, with either per-frame slot updates or
 * root-motion offsets. Replaying the clip releases the seated entries and clears them, and
 * destroying the playable releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActorFinder;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class CharacterInteractBehavior : CustomBehaviour
{
    /// <summary>
    /// Seated entries, one per character at most, kept across frames so a slot is claimed once and
    /// released later in OnBehaviourPlay or OnPlayableDestroy.
    /// </summary>
    private readonly List<(ActorCharacterAgent agent, CharacterEntity character, InteractiveSlot interactiveSlot, PlayCharacterAnimation animation)> list = new List<(ActorCharacterAgent, CharacterEntity, InteractiveSlot, PlayCharacterAnimation)>();
    /// <summary>
    /// Playable time sampled on the previous frame; used to get this frame's elapsed time and the
    /// root-motion delta.
    /// </summary>
    float                                                                                                                                                                curTime;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var clip = this.clip.asset as CharacterInteract;
        if (clip == null || currentEventCircle == null || currentEventCircle.place?.furnitures == null) return;
        if (currentActor?.agentList != null)
        {
            // targets stays null when the place has no furniture of this slot type; the
            // nearest-slot branch then yields no slot and the agent is skipped.
            currentEventCircle.place.furnitures.TryGetValue(clip.slotType, out var targets);

            foreach (var agent in currentActor.agentList)
            {
                if (agent.Character == null) continue;
                // Characters already seated are skipped so they never claim a second slot.
                if (list.Any(tuple => tuple.character == agent.Character)) continue;
                // Unless the event circle uses a fake actor, only agents in the waiting state can
                // be seated.
                if (agent.state != ActorCharacterAgentState.waiting && !currentEventCircle.useFakeActor) continue;
                InteractiveSlot furniture = null;
                // Furniture-train clips take only students, and use their club member slot if they
                // have one; other clips pick the not-in-use slot closest to the character's
                // position.
                if (clip.isFurnitureTrain)
                {
                    if (agent.Character.Job is not Student student) continue;
                    furniture = student.clubMember?.slot;
                }
                else
                    furniture = targets?.Where(s => !s.inUse).MinOneWithGC(s => (s.transform.position - agent.Character.Position).magnitude);

                // Unity's object-to-bool check is false for a null or destroyed slot, so no entry
                // is added in that case.
                if (furniture)
                {
                    list.Add((agent, agent.Character, furniture, furniture.GetInteractionAnimation()));
                    // The slot is claimed here, after the entry is recorded, so OnBehaviourPlay
                    // and OnPlayableDestroy can later end every slot that was started.
                    furniture.StartInTimeline(agent.Character);
                }
            }
        }

        // last keeps the previous sample; because OnBehaviourPlay resets curTime, the first frame
        // after play gets a delta near zero.
        var last = curTime;
        curTime = Convert.ToSingle(playable.GetTime());
        var deltaTime = curTime - last;
        foreach (var (agent, character, furniture, animation) in list)
        {
            // Start time is 0, so the key follows the clip-local time directly, e.g. 2.0 s into
            // the clip samples the animation 2.0 s in at Speed 1.
            var key = animation.animationConfig.CalcutaleAnimationKey(0, animation.Speed, curTime, animation.reverse, animation.Offset);
            agent.animationKey = key;
            agent.StaticPosition = furniture.transform.position;
            agent.StaticRotation = furniture.transform.rotation.eulerAngles.y;
            // Static transform mode keeps the agent on the slot's position and yaw each frame.
            agent.useStaticTransform = true;
            if (!animation.UseRootMotion) //如果使用根骨骼动画，必须使用静态key，不能根据时间计算出key。因为无法保证每次更新都能遍历所有的animation
            {
                // Skipped when time did not move forward, e.g. while paused or when scrubbing
                // backwards.
                if (deltaTime > 0)
                    furniture.UpdateInTimeline(agent, deltaTime);
            }
            else
            {
                // This root-motion offset stays in place only when the actor point branch runs;
                // otherwise it is replaced by the CalcPos result below.
                agent.Offset = animation.config.rootMotionsPos[key];
                // With no layout and an actor point present, root motion from last to curTime is
                // added to the actor point: xyz rotated into its local frame, and w applied as
                // yaw.
                if (agent.actor.getLayout == null && agent.actor.actorPoint)
                {
                    var delta = animation.config.CalcDeltaPos(animation.animationConfig, 0, animation.Speed, last, curTime, animation.reverse, animation.Offset);
                    agent.actor.actorPoint.localPosition    += (agent.actor.actorPoint.localRotation * delta.ToVector3());
                    agent.actor.actorPoint.localEulerAngles += new Vector3(0, delta.w, 0);
                }
                else
                    agent.Offset = animation.config.CalcPos(animation.animationConfig, 0, animation.Speed, curTime, animation.reverse, animation.Offset);
            }
        }
    }


    public override void OnPlayableDestroy(Playable playable)
    {
        foreach (var (_, character, interactiveSlot, __) in list)
        {
            // Ends the slot interaction for each entry; the list itself is not cleared here.
            interactiveSlot.EndInTimeline(character);
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);
        // Releases and clears seated entries so replaying the clip claims slots again from scratch.
        foreach (var (_, character, interactiveSlot, __) in list)
            interactiveSlot.EndInTimeline(character);
        // Cleared after releasing, so the seating loop in ProcessFrame treats every agent as
        // unseated again.
        list.Clear();
        // Taken from the playable so the first deltaTime measures from where playback starts, not
        // from an old value.
        curTime = Convert.ToSingle(playable.GetTime());
    }
}
