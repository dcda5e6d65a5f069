/*
 * An asset listing the choices used when creating the school president and school identity: a
 * name, male and female appearance generation configs, stature types, physique and fat ranges,
 * badge and flag colour palettes, and the uniform part groups for each sex.
 */
using ProjectSchoolNs.CharacterNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 校长的属性
/// </summary>
[CreateAssetMenu(menuName = "DataTable/Character/CreateCharacterConfig")]
public class CreateSchoolPresidentConfig : SerializedScriptableObject
{
    public string presidentName;
    public CharacterAppearanceGenerationConfig Appearance_M;
    public CharacterAppearanceGenerationConfig Appearance_FM;

    public List<int> statureType;
    public Vector2 physiqueRange;
    public Vector2 fatRange;

    public List<Color> schoolBadgeColor0;
    public List<Color> schoolBadgeColor1;
    public List<Color> schoolBadgeBGColor0;
    public List<Color> schoolBadgeBGColor1;

    public List<Color> schoolFlagColor;

    public List<CharacterPartGroup> maleUniforms;
    public List<CharacterPartGroup> femaleUniforms;
}
