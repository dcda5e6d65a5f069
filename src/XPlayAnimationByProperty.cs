/*
 * Clip that animates an actor's agents from an array of animation ids stored in the event circle's
 * properties under PropertyName. On play it reads the array once. Each frame it turns each agent's
 * id into an animation key at clip-local time with speed 1.
 */
using System;
using Zennerix;
using Zennerix.CharacterSystem;
using UnityEngine;
using UnityEngine.Playables;

public class CharacterPlayAnimationByActor : CharacterClipBase
{
    public string PropertyName;
    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour behaviour)
    {
        // Created with zero inputs.
        var playable = ScriptPlayable<CharacterPlayAnimationByActorBehaviour>.Create(graph, 0);
        behaviour = playable.GetBehaviour();
        return playable;
    }
}

[Serializable]
public class CharacterPlayAnimationByActorBehaviour : CustomBehaviour
{
    float curTime;
    int[] animationIDs;
    public CharacterPlayAnimationByActor clipAsset => (CharacterPlayAnimationByActor)clip.asset;
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        currentEventCircle = currentGameObject.GetComponent<EventCircle.EventCircleInstanceV2>();
        base.OnBehaviourPlay(playable, info);
        
        if(currentActor == null)
            return;
        if (currentActor.agentList == null)
        {
            currentActor.GenAgentList();
        }
        // Falls back to null when the property is absent; ProcessFrame then treats every agent as
        // having no id.
        animationIDs = currentEventCircle.porperty.GetPorpertyValue<int[]>(clipAsset.PropertyName, null);
    }
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        curTime = Convert.ToSingle(playable.GetTime());
        // key lives outside the loop, so an agent with no usable id gets the key of the last agent
        // before it that had one, or 0 if none did.
        var key = 0;
        if(currentActor?.agentList == null)
            return;
        foreach (var agent in currentActor.agentList)
        {
            if (animationIDs != null && agent.index < animationIDs.Length)
            {
                var index = animationIDs[agent.index];
                // -1 in the array means no animation for that agent.
                if (index != -1)
                {
                    // A temporary animation built from the id with speed 1; reverse and Offset
                    // keep their defaults.
                    PlayCharacterAnimation ani = new PlayCharacterAnimation() { Animation = animationIDs[agent.index], Speed = 1 };
                    key = ani.animationConfig.CalcutaleAnimationKey(0, ani.Speed, curTime, ani.reverse, ani.Offset);
                }
            }
            agent.animationKey = key;
        }
    }
}
