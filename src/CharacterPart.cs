/*
 * Game item for one wearable or body part, with male and female flags, warmCool and fashion
 * floats, a PartMask, a profile object or sprite, and runtime-only fields (sources, IsModEx) that
 * Unity does not serialize.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs;

[IgnoreI18nText]
[CreateAssetMenu(fileName = "new CharacterPart",
          menuName = "DataTable/Character/CharacterPart")]
public class CharacterPart : GameItem
{
    public bool male;
    public bool female;
    public float warmCool;
    public float fashion;
    public PartMask partMask;
    public GameObject ProfileGO;
    public Sprite ProfileSprite;
    [NonSerialized]
    public I_GameContentSources sources;
    public bool CanCreateProfileGoBySprite { get; set; }
    public bool HideInModEdit;
    [NonSerialized] public bool IsModEx;
}
