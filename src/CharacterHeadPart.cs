/*
 * Game item for one head choice, bundling its head, eye and mouth CharacterPart assets with a face
 * profile object and a float headOffset.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs;

[CreateAssetMenu(fileName = "new CharacterHeadPart",
          menuName = "DataTable/Character/CharacterHeadPart")]
[IgnoreI18nText]
public class CharacterHeadPart : GameItem
{
    public CharacterPart Head;
    public CharacterPart Eye;
    public CharacterPart Mouth;
    public GameObject FaceProfile;

    public float headOffset;
}
