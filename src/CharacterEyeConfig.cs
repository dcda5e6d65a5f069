/*
 * Asset for one eye option, holding the unique id that appearances store, icon and profile
 * sprites, a SameDir flag and an EmoteBlock per Emote.
 */
using Zennerix.CharacterSystem;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using FrameworkNs;

[CreateAssetMenu(fileName = "new CharacterEyeConfig",
          menuName = "DataTable/Character/CharacterEyeConfig")]
public class CharacterEyeConfig : SerializedScriptableObject
{
    [UniqueId]
    public long id;
    public string DebugName;
    public Sprite icon;
    public Sprite Profile;
    public bool SameDir;
    public Dictionary<Emote, EmoteBlock> emoteBlock;
}
