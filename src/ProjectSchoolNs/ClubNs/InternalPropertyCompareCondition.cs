/*
 * A condition that reads one character property chosen by UsageType. It supplies that property's
 * icon, display name and numeric value to the ValueConpairCondition base. Only the field matching
 * UsageType is used: BasePropertyType for Base, CategoryType for Second, ExtendedPropertyId for
 * Extended, and InternalExtendedPropertyType for InternalExtended. Both extended kinds look up
 * their definition through CharacterModule.
 */
using System;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.PropertyNs;
using ProjectSchoolNs.CourseNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.ClubNs
{
    [Serializable]
    public class InternalPropertyCompareCondition : ValueConpairCondition
    {
        /// <summary>
        /// Selects the property source. The LabelText attributes only set how each value is shown
        /// in the Odin inspector.
        /// </summary>
        public enum Type
        {
            [LabelText("基础属性")]
            Base,

            [LabelText("知识技能")]
            Second,
            
            [LabelText("内部Extended属性")]
            InternalExtended,
            
            [LabelText("Extended属性")]
            Extended,
        }

        public Type UsageType;
        public BasePropertyType BasePropertyType;
        public CategoryType CategoryType;
        public InternalExtendedPropertyType InternalExtendedPropertyType;
        public long ExtendedPropertyId;

        public override UnityEngine.Sprite GetIcon()
        {
            switch (UsageType)
            {
                case Type.Base:
                    return AssetNs.SpriteTable.GetBasePropertyIcon(BasePropertyType);
                case Type.Second:
                    return AssetNs.SpriteTable.GetCatgoryIcon(CategoryType);
                case Type.Extended:
                    // An id with no registered definition yields no icon rather than an error.
                    if (!FrameworkNs.Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(ExtendedPropertyId, out var extendedPropertyDefinition))
                        return null;
                    return extendedPropertyDefinition.Icon;
                case Type.InternalExtended:
                    if (!FrameworkNs.Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(
                            InternalExtendedPropertyType,
                            out var extendedPropertyDefinition2))
                        return null;
                    return extendedPropertyDefinition2.Icon;
                default:
                    return null;
            }
        }

        public override string GetPPTName()
        {
            switch (UsageType)
            {
                case Type.Base:
                    return TextTable.BasePropertyDicText(BasePropertyType);
                case Type.Second:
                    return TextTable.CategoryTypeKnowledgeText(CategoryType);
                case Type.Extended:
                    // A failed lookup gives an empty name here, while an unhandled UsageType below
                    // gives null, so callers can receive either.
                    if (!FrameworkNs.Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(ExtendedPropertyId, out var extendedPropertyDefinition))
                        return "";
                    return extendedPropertyDefinition.Name;
                case Type.InternalExtended:
                    if (!FrameworkNs.Module<CharacterModule>.Instance.TryGetExtendedPropertyDefinition(
                            InternalExtendedPropertyType,
                            out var extendedPropertyDefinition2))
                        return "";
                    return extendedPropertyDefinition2.Name;
                default:
                    return null;
            }
        }

        public override float GetPPTValue(Character character)
        {
            switch (UsageType)
            {
                case Type.Base:
                    // Base reads the Value of the matching entry in the character's base
                    // properties.
                    return character.baseProperty.GetPropertyFromType(BasePropertyType).Value;
                case Type.Second:
                    // The explicit cast throws InvalidCastException when the character's Job is
                    // not a Student, so Second only works for students.
                    return ((Student)character.Job).SecondProperty.GetValueFromType(CategoryType);
                case Type.Extended:
                    // Extended and InternalExtended use the same ExtendedProperty indexer, keyed
                    // either by id or by the internal enum.
                    return character.ExtendedProperty[ExtendedPropertyId];
                case Type.InternalExtended:
                    return character.ExtendedProperty[InternalExtendedPropertyType];
                default:
                    // Unknown types count as 0.
                    return 0;
            }
        }
    }
}
