/*
 * Defines a student race config asset: a unique id, a level, ranges for extended properties and
 * four base abilities (each defaulting to 5–10), and a weighted list of elite character assets. It
 * also declares the serializable random-tag types that nest tag entries.
 */
using System;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;
using FrameworkNs;
using System.Collections.Generic;

/// <summary>
/// 学生理科信息
/// </summary>
[CreateAssetMenu(fileName = "StudentRaceConfig", menuName = "DataTable/Character/StudentRaceConfig")]
public class StudentRaceConfig : ScriptableObject
{
    [Header("唯一ID")] [UniqueId] public long id;

    public int level;

    public InternalExtendedPropertyRangeItem[] InternalExtendedPropertyRanges;

    /// <summary>
    /// Marked obsolete and hidden, so existing assets keep the value but it can no longer be edited
    /// in the inspector.
    /// </summary>
    [Header("理科随机标签")] [Obsolete]
    [HideInInspector]
    public Vector2Int randomTagCountRange;

    [Header("记忆力")] public Vector2 MemoryAbilityRange = new Vector2(5, 10);

    [Header("智力")] public Vector2 IntelligenceAbilityRange = new Vector2(5, 10);

    [Header("感知力")] public Vector2 PerceptivityAbilityRange = new Vector2(5, 10);

    [Header("体力")] public Vector2 CorporeityAbilityRange = new Vector2(5, 10);

    [Header("理科新赛道")] public List<RandomListItem<SecificCharacterAsset>> elites = new();
}

[Serializable]
public class StudentRandomTag
{
    public bool display;

    [TagSelecter] public long tag;

    /// <summary>
    /// Min only limits inspector input to zero or more.
    /// </summary>
    [Min(0)] public float chance = 1f;
}

[Serializable]
public class GroupedStudentRandomTag : StudentRandomTag
{
    /// <summary>
    /// Range limits inspector input to 0–1.
    /// </summary>
    [Range(0f, 1f)] public float effectChance;
}

[Serializable]
public class RandomTagGroup
{
    public GroupedStudentRandomTag[] tags;
}
