/*
 * Clip asset for an interaction on the character track; it creates a CharacterInteractBehavior
 * playable.
 */
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Scripting;

[System.Serializable]
public class CharacterInteract : CharacterClipBase
{
    public bool isFurnitureTrain;
    [SerializeField][HideInInspector] private int slotTypeID;

    /// <summary>
    /// Only the type ID is serialized, and each get builds a new selector from it, so editing the
    /// returned object does not change the clip.
    /// </summary>
    public InteractiveSlotSelectorV2 slotType
    {
        get
        {
            return new InteractiveSlotSelectorV2() { InteractiveSlotTypeID = slotTypeID };
        }
        set
        {
            slotTypeID = value.InteractiveSlotTypeID;
        }
    }

    public bool controlTransform = false;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterInteractBehavior>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }

}
