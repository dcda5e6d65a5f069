/*
 * Groups the character module's configuration assets (the animation config, the part config and
 * the president-creation config) into one IConfig ScriptableObject.
 */
using FrameworkNs.ConfigNs;

using ProjectSchoolNs;

using UnityEngine;

/// <summary>
/// 角色模块配置表SO
/// </summary>
[CreateAssetMenu(menuName = "DataTable/Character/CharacterConfigSO", fileName = "CharacterConfigSO")]
[System.Serializable]
public class CharacterConfigSO : ScriptableObject, IConfig
{

	public CharacterAnimationConfig characterAnimationConfig;
	
	public CharacterPartConfigV2 characterPartConfigV2;

	public CreateSchoolPresidentConfig createCharacterConfig;

}
