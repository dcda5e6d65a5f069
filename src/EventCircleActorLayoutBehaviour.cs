/*
 * Applies an EventCircleActor clip to the current actor. On play it installs the clip's layout as
 * the actor's override, links the layout back to the actor and its circle, and can move the actor
 * point. Each frame it assigns the override again, and on pause it clears the override.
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
using Zennerix.CharacterSystem;

[System.Serializable]
public class EventCircleActorLayoutBehaviour : CustomBehaviour
{
    List<CharacterEntity> bindingCharacters => (List<CharacterEntity>)BindingData;
    private EventCircleActor clipAsset => (EventCircleActor)clip.asset;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // ProcessFrame assigns even a null layout, so a clip without a layout keeps any override
        // cleared while it plays.
        if (currentActor != null)
            currentActor.overwrideLayout = clipAsset.layout;
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);
        currentEventCircle = currentGameObject.GetComponent<EventCircleInstanceV2>();


        if (currentActor != null)
        {
            if (clipAsset.layout != null)
            {
                currentActor.overwrideLayout = clipAsset.layout;
                currentActor.overwrideLayout.circle = currentActor.currentEventCircle;
                currentActor.overwrideLayout.curentActor = currentActor;
            }

            if (clipAsset.setActorLocalPosition)
            {
                currentActor.actorPoint.localPosition = clipAsset.ActorLocalPosition;
                currentActor.actorPoint.localRotation = clipAsset.ActorLocalRotation;
            }

        }


    }
    public override void OnBehaviourPause(Playable playable, FrameData info)
    {
        // Clearing requires both a circle and an actor. If the component lookup on play found no
        // circle, the override stays set.
        if (currentEventCircle != null && currentActor != null)
        {
            currentActor.overwrideLayout = null;
        }
    }
}
