/*
 * Central character-part table: id-keyed dictionaries for parts, part groups, heads, brows, eyes,
 * mouths and noses, plus two GeoGroupConfig references, default eye, mouth and head assets and a
 * default Appearance. The static characterPartConfigV2 property returns the instance held by
 * Zennerix.ResourcesLoader.characterConfig on each read. Callers therefore reach the loaded table
 * through the class itself without keeping their own reference to the asset.
 */
using FrameworkNs.ConfigNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using ProjectSchoolNs;
using ProjectSchoolNs.GPUInstanceNs;
using Zennerix.CharacterSystem;

[CreateAssetMenu(fileName = "new CharacterPartConfig",
          menuName = "DataTable/Character/CharacterPartConfig")]
public class CharacterPartConfigV2 : SerializedScriptableObject, IBeforeBuildConfig
{
    public GeoGroupConfig GeoGroup;
    public GeoGroupConfig TP_GeoGroup;
    public Dictionary<long, CharacterPart> partGUIDDic;
    public Dictionary<long, CharacterPartGroup> CharacterPartGroupDic;
    public Dictionary<long, CharacterHeadPart> CharacterHeadPartDic;
    public Dictionary<long, CharacterBrowConfig> CharacterBrowConfigDic;
    public Dictionary<long, CharacterEyeConfig> CharacterEyeConfigDic;
    public Dictionary<long, CharacterMouthConfig> CharacterMouthConfigDic;
    public Dictionary<long, CharacterNoseConfig> CharacterNoseConfigDic;
    public CharacterEyeConfig defualtCharacterEyeConfig;
    public CharacterMouthConfig defualtCharacterMouthConfig;
    public CharacterHeadPart defualtCharacterHeadPart;
    public Appearance DefaultCharacterAppearance;

    #region extend Mod

    public static CharacterPartConfigV2 characterPartConfigV2
    {
        get { return Zennerix.ResourcesLoader.characterConfig.characterPartConfigV2; }
    }

    #endregion
}
