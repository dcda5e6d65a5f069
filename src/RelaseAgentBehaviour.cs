/*
 * When the clip starts, calls RelaseAllAgent on the current actor and, if the clip's
 * closeActorFinder is set, sets the actor's canNotFind flag. The class overrides only
 * OnBehaviourPlay.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UIElements;
using CharacterBehaviour;
using Zennerix;
using EventCircle;
using FrameworkNs;
using Zennerix.CharacterSystem;
[System.Serializable]
public class RelaseAgentBehaviour : CustomBehaviour
{
    RelaseAgentClip clipAsset => (RelaseAgentClip)clip.asset;

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);
        if(currentActor != null)
        {
            currentActor.RelaseAllAgent();
        }
        if (clipAsset.closeActorFinder && currentActor != null)
        {
            currentActor.canNotFind = true;
        }
    }
}
