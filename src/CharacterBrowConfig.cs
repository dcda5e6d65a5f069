/*
 * Asset for one eyebrow option: the unique id that appearances store, a debug label and a profile
 * sprite.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using FrameworkNs;

[CreateAssetMenu(fileName = "new CharacterBrowConfig",
          menuName = "DataTable/Character/CharacterBrowConfig")]
public class CharacterBrowConfig : SerializedScriptableObject
{
    [UniqueId]
    public long id;
    public string DebugName;
    public Sprite Profile;
}
