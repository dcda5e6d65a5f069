/*
 * Runs one pooled character sub-behaviour for each agent of the current actor while the clip is
 * active. OnBehaviourPlay must run first, because it builds the list: for each agent it copies the
 * event circle's properties into memory links and takes a behaviour from the character module.
 * ProcessFrame advances each behaviour with the timeline's delta time, then returns and drops it
 * once it has no current node. OnBehaviourPause ends and returns whatever is left.
 */
using Sirenix.Serialization;
using System.Collections.Generic;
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
[ExecuteInEditMode]
public class CharacterSubBehaviourBehaviour : CustomBehaviour
{
    List<ICharacterSubBehaviour> subBehaviours;
    /// <summary>
    /// Timeline time of the previous frame. It starts at 0, so the first frame's delta is the whole
    /// elapsed clip time.
    /// </summary>
    float lastTime = 0;
    CharacterSubBehaviourClip clipAsset => (CharacterSubBehaviourClip)clip.asset;
    List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var time = System.Convert.ToSingle(playable.GetTime());
        // The delta comes from the playable's own clock, so it follows timeline speed; for
        // example, time 1.25 after 1.20 gives 0.05.
        var deltaTime = time - lastTime;
        lastTime = time;
        for (int i = 0; i < subBehaviours.Count; i++)
        {
            var b = subBehaviours[i];
            if(b == null)
            {
                return;
            }

            b.Behaviour.DeltaTime = deltaTime;
            b.Behaviour.UnscaleDeltaTime = Time.unscaledDeltaTime;
            b.Update();
            // A behaviour with no current node has finished, so it goes back to the pool and
            // leaves the list. Decrementing i keeps the entry that shifts into this slot from
            // being skipped.
            if (b.CurrentNodeBehaviour == null)
            {
                FrameworkNs.Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance
                    .CharacterBehaviourSubModule.ReturnBehaviour(b.Behaviour);
                this.subBehaviours.Remove(b);
                i--;
            }

        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        currentEventCircle = currentGameObject.GetComponent<EventCircleInstanceV2>();

        base.OnBehaviourPlay(playable, info);
        subBehaviours = new List<ICharacterSubBehaviour>();
        foreach (var agent in currentActor.agentCharacterList)
        {
            var porpertyLink = new List<CharacterBehaviour.MemoryLink>();
            foreach (var p in currentEventCircle.porperty)
            {
                porpertyLink.Add(new CharacterBehaviour.MemoryLink(p.Value, p.Key));
            }

            var cb = clipAsset.behaviour;
            var subBehaviour = FrameworkNs.Module<ProjectSchoolNs.CharacterNs.CharacterModule>.Instance
                    .CharacterBehaviourSubModule.TakeBehaviour(cb.Id, agent.Key, porpertyLink.ToArray());

            // An agent whose taken behaviour is null or has no root node gets no list entry.
            if (subBehaviour != null && subBehaviour.RootNodeBehaviour != null)
            {
                CharacterSubBehaviour cha = new CharacterSubBehaviour(subBehaviour);
                subBehaviours.Add(cha);
            }

        }
    }

    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        if (subBehaviours == null)
        {
            return;
        }
        // A pause reported within the first 0.01 s of clip time leaves every behaviour running and
        // unreturned.
        if (playable.GetTime() < 0.01f)
        {
            return;
        }

        foreach (var b in subBehaviours)
        {
            if(b != null)
            {
                if(b != null)
                    b.End();
                ProjectSchoolNs.CharacterNs.CharacterModule.Instance.CharacterBehaviourSubModule.ReturnBehaviour(b.Behaviour);
            }
        }
    }
}
