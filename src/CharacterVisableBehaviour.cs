/*
 * Applies the clip's visibility flags to every agent of the current actor on each processed frame,
 * so the values are asserted again for as long as the clip plays. Play only runs the base setup
 * and pause restores nothing, so the last applied values remain after the clip ends.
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
public class CharacterVisableBehaviour : CustomBehaviour
{
    CharacterVisable clipAsset => (CharacterVisable)clip.asset;
    List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if(currentActor != null)
        {
            foreach (var agent in currentActor.agentCharacterList)
            {
                agent.Key.SetVisable(clipAsset.setVisable);
                // An agent without a mark gets only its character visibility set.
                if(agent.Key.characterMark != null)
                {
                    agent.Key.characterMark.visable = clipAsset.setMarkVisable;
                }
            }
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);
    }
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {

    }
}
