/*
 * Asset for one mouth option: its unique id, a debug label, a profile sprite that still loads data
 * saved under the field name eye, and an EmoteBlock per Emote.
 */
using Zennerix.CharacterSystem;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using FrameworkNs;

[CreateAssetMenu(fileName = "new CharacterFaceConfig",
          menuName = "DataTable/Character/CharacterFaceConfig")]
public class CharacterMouthConfig : SerializedScriptableObject
{
    [UniqueId]
    public long id;

    public string DebugName;
    [FormerlySerializedAs("eye")]
    public Sprite Profile;

    public Dictionary<Emote, EmoteBlock> emoteBlock;
}
