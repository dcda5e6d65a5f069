/*
 * Asset for one nose option: a unique id, a profile sprite that still loads data saved under the
 * field name eye, and a debug label.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using FrameworkNs;

[CreateAssetMenu(fileName = "new CharacterNoseConfig",
          menuName = "DataTable/Character/CharacterNoseConfig")]
public class CharacterNoseConfig : SerializedScriptableObject
{
    [UniqueId]
    public long id;
    [FormerlySerializedAs("eye")]
    public Sprite Profile;
    public string DebugName;
}
