/*
 * Declares the minigame contract and the team data handed to Prepare, plus serializable conditions
 * that test a character property against a reference value. MiniGameTeamInfo carries a school, a
 * fixed-size entity array, the team's strategy and an optional masses config. The entity array is
 * filled later by the caller or by the minigame. The condition classes share
 * ValueConpairCondition's comparison and text building, and differ only in which property they
 * read and how they look up its name and icon.
 */
using System;
using UnityEngine;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.MassesNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.TimeNs;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.ClubNs
{
    /// <summary>
    /// minigame专属之团队结构体
    /// </summary>
    public class MiniGameTeamInfo
    {
        /// <summary>
        /// Length is fixed at construction to the member count; every slot starts null and is
        /// filled later.
        /// </summary>
        public readonly CharacterEntity[] Entities;
        public ClubMatchSchool School;
        /// <summary>
        /// When set, ClubMiniGameByEC generates a new character for every slot; only the
        /// four-argument constructor sets it.
        /// </summary>
        public MassesConfig MassesConfig;
        public readonly IClubStrategyRuntime StrategyRuntime;

        public MiniGameTeamInfo(ClubMatchSchool school, int teamMemberCount, IClubStrategyRuntime strategyRuntime)
        {
            School = school;
            Entities = new CharacterEntity[teamMemberCount];
            StrategyRuntime = strategyRuntime;
        }

        public MiniGameTeamInfo(ClubMatchSchool school, int teamMemberCount, IClubStrategyRuntime strategyRuntime, MassesConfig massesConfig)
        {
            School = school;
            Entities = new CharacterEntity[teamMemberCount];
            StrategyRuntime = strategyRuntime;
            MassesConfig = massesConfig;
        }
    }

    public interface IClubMiniGame
    {
        public enum GameState
        {
            Idle,
            Prepare,
            Playing,
            Timeup,
        }

        public enum GameType
        {
            Train,
            Match,
        }

        public ClubBase Club { get; }
        public IClubMiniGameTeam TeamA { get; }
        public IClubMiniGameTeam TeamB { get; }

        public bool IsPlaying { get; }
        public void StartGame();
        public bool InGame(CharacterEntity characterEntity);
        public void EndGame();
        public void Prepare(GameType match, MiniGameTeamInfo[] miniGameTeamConfigs, bool shouldWin = false);

        /// <summary>
        /// For a match, the winner gets a random score from 51 up to maxScore inclusive and the
        /// loser gets the remainder, so the two scores always sum to maxScore. For example, with
        /// maxScore 100 and A winning, a roll of 70 gives 70 to 30. Training leaves both scores at
        /// zero.
        /// </summary>
        public static void GenScoreAB(bool isMatch, bool aWin, int maxScore, out int sa, out int sb)
        {
            sa = sb = 0;
            if (!isMatch) return;

            if (aWin)
            {
                // Unity's integer Range excludes its upper bound, hence the plus one.
                sa = UnityEngine.Random.Range(51, maxScore + 1);
                sb = maxScore - sa;
            }
            else
            {
                sb = UnityEngine.Random.Range(51, maxScore + 1);
                sa = maxScore - sb;
            }
        }
    }

    #region condition

    /// <summary>
    /// Base for a condition that can be shown as text and an icon and tested against a character;
    /// Addition is a value stored alongside it for callers.
    /// </summary>
    [Serializable]
    public abstract class PowerAddtionCondition
    {
        public abstract string GetText();
        public abstract bool CheckCondition(Character character);
        public abstract Sprite GetIcon();
        public float Addition;
    }

    [Serializable]
    public abstract class ValueConpairCondition : PowerAddtionCondition
    {
        public Comparision comparision;
        public float refValue;
        public abstract string GetPPTName();
        public abstract float GetPPTValue(Character character);

        /// <summary>
        /// Joins the property name, the comparison text and the reference value with no separators.
        /// </summary>
        public override string GetText()
        {
            var name = GetPPTName();
            var com = TextTable.ComparisionDicText(comparision);

            return name + com + refValue;
        }

        public override bool CheckCondition(Character character)
        {
            var value = GetPPTValue(character);

            // Compares as floats, so Equal and NotEqual use exact float equality; a comparison
            // value not listed falls back to equality.
            switch (comparision)
            {
                case Comparision.Equal:
                    return value == refValue;
                case Comparision.NotEqual:
                    return value != refValue;
                case Comparision.Greater:
                    return value > refValue;
                case Comparision.GreaterOrEqual:
                    return value >= refValue;
                case Comparision.Less:
                    return value < refValue;
                case Comparision.LessOrEqual:
                    return value <= refValue;
                default:
                    return value == refValue;
            }
        }
    }

    [Serializable]
    public class BasePPTConpairCondition : ValueConpairCondition
    {
        public BasePropertyType type;

        public override string GetPPTName()
        {
            return TextTable.BasePropertyDicText(type);
        }

        public override float GetPPTValue(Character character)
        {
            return character.baseProperty.GetPropertyFromType(type).Value;
        }

        public override Sprite GetIcon()
        {
            return SpriteTable.GetBasePropertyIcon(type, SpriteTable.Size.small);
        }
    }

    [Serializable]
    public class SecondPPTConpairCondition : ValueConpairCondition
    {
        public CategoryType type;

        public override string GetPPTName()
        {
            return TextTable.CategoryTypeKnowledgeText(type);
        }

        public override float GetPPTValue(Character character)
        {
            // The cast requires the character's job to be a Student.
            return ((Student) character.Job).SecondProperty.GetValueFromType(type);
        }

        public override Sprite GetIcon()
        {
            return SpriteTable.GetCatgoryIcon(type, SpriteTable.Size.small);
        }
    }

    /// <summary>
    /// Same lookups as InternalExtenedPropertyConpairCondition, kept only under an obsolete mark.
    /// </summary>
    [Serializable, Obsolete("use InternalExtenedPropertyConpairCondition")]
    public class OtherPPTConpairCondition : ValueConpairCondition
    {
        public InternalExtendedPropertyType type;

        public override string GetPPTName()
        {
            // An unknown property definition gives an empty name here and a null icon below,
            // rather than failing.
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(type, out var def))
                return "";

            return def.Name;
        }

        public override float GetPPTValue(Character character)
        {
            return character.ExtendedProperty[type];
        }

        public override Sprite GetIcon()
        {
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(type, out var def))
                return null;

            return def.Icon;
        }
    }

    [Serializable]
    public class InternalExtenedPropertyConpairCondition : ValueConpairCondition
    {
        public InternalExtendedPropertyType type;

        public override string GetPPTName()
        {
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(type, out var def))
                return "";

            return def.Name;
        }

        public override float GetPPTValue(Character character)
        {
            return character.ExtendedProperty[type];
        }

        public override Sprite GetIcon()
        {
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(type, out var def))
                return null;

            return def.Icon;
        }
    }

    [Serializable]
    public class ExtenedPropertyConpairCondition : ValueConpairCondition
    {
        /// <summary>
        /// Identifies the extended property by numeric id instead of the internal enum.
        /// </summary>
        public long Id;

        public override string GetPPTName()
        {
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(Id, out var def))
                return "";

            return def.Name;
        }

        public override float GetPPTValue(Character character)
        {
            return character.ExtendedProperty[Id];
        }

        public override Sprite GetIcon()
        {
            if (!Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(Id, out var def))
                return null;

            return def.Icon;
        }
    }

    #endregion
}
