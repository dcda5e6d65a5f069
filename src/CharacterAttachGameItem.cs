/*
 * Timeline clip asset that holds the settings for putting a game item on each agent of a bound
 * actor; its playable is a CharacterAttachGameItemBehaviour, which reads these fields through the
 * clip's asset.
 */
using System;
using ProjectSchoolNs.GameItemNs;
using UnityEngine.Playables;
using UnityEngine.Scripting;
using Zennerix.GameItemSystem;
using EventCircle;
using FrameworkNs;
using ProjectSchoolNs.GPUInstanceNs;
using UnityEngine;
using Object = UnityEngine.Object;

[System.Serializable]
public class CharacterAttachGameItem : CharacterClipBase
{
    public GameItem gameitem;
    /// <summary>
    /// When non-empty, one entry is picked at random for each agent in place of gameitem, but
    /// gameitem must still be set because playback checks it first.
    /// </summary>
    public GameItem[] gameitems;
    public bool UseHoleStyle;
    public CharacterBonePart attchPart;
    public string useHoldType;
    public bool PutOnGround;
    public bool textureOffsetByMemory; //用于记录是否需要读档
    public string memoryKey;

    public override Playable CreateClipBehaviour(PlayableGraph graph, out CustomBehaviour customBehaviour)
    {
        var playable = ScriptPlayable<CharacterAttachGameItemBehaviour>.Create(graph);
        customBehaviour = playable.GetBehaviour();
        return playable;
    }
}
