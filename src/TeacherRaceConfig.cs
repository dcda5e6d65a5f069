/*
 * Adds teaching, researching and managing ability ranges to the staff race config. Each default is
 * (1, 1).
 */
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

/// <summary>
/// 教员的种族属性
/// </summary>
[CreateAssetMenu(fileName = "TeacherRaceConfig", menuName = "DataTable/Character/TeacherRaceConfig")]
public class TeacherRaceConfig : StaffRaceConfig
{
    /// <summary>
    /// Every read of a Roll property calls the helper again on the current range; no result is
    /// stored.
    /// </summary>
    public float RollTeachingAbility => CydaLin.Kit.RandomVector2(TeachingAbilityRange);
    [Header("教学能力数值范围")] public Vector2 TeachingAbilityRange = new Vector2(1, 1);
    public float RollResearchingAbility => CydaLin.Kit.RandomVector2(ResearchingAbilityRange);
    [Header("研究能力数值范围")] public Vector2 ResearchingAbilityRange = new Vector2(1, 1);
    public float RollManagingAbility => CydaLin.Kit.RandomVector2(ManagingAbilityRange);
    [Header("管理能力数值范围")] public Vector2 ManagingAbilityRange = new Vector2(1, 1);
}
