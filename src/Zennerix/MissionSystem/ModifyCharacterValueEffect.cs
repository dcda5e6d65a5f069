/*
 * Applies one kind of change to a character or its job, chosen by modifyType: money, base
 * property, knowledge category, staff ability, nature or management difficulty. Invoke performs
 * the change and getEventMessage builds matching localized text from the same fields. The ShowIf
 * attributes show only the fields relevant to the selected type in the inspector. value is the
 * shared amount for most types, while EffectNature reads its two amounts from Nature instead.
 */
using Zennerix.CharacterSystem;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using static FrameworkNs.Framework;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 更改人物属性的事件
    /// </summary>
    public class ModifyCharacterValueEffect : CharacterEventEffect
    {

        /// <summary>
        /// Members take implicit numbers by position, so inserting or removing a member shifts the
        /// values of all later ones.
        /// </summary>
        public enum ModifyType
        {
            EffectMoney,
            EffectReputation,
            empty,
            [System.Obsolete]
            ModifyPhysicalProperties,
            ModifySecondProperty,
            ModifyBaseProperty,
            EffectNature,
            [System.Obsolete]
            AddSatisfaction_obsolete,
            ModifyStaffAbility,
            ManageDifficult,
        }

        public ModifyType modifyType;

        [ShowIf("modifyType", ModifyType.ModifyBaseProperty)]
        public CharacterSystem.BasePropertyType basePropertyType;

        [ShowIf("modifyType", ModifyType.ModifyBaseProperty)]
        [TooltipAttribute("通过雕像增加的能力有上限, 超过了就不能再加了")]
        public bool isStatue;

        [ShowIf("modifyType", ModifyType.ModifySecondProperty)]
        public ProjectSchoolNs.CourseNs.CategoryType secondPropertyType;

        [ShowIf("modifyType", ModifyType.ModifyStaffAbility)]
        public ProjectSchoolNs.CharacterNs.StaffAbilityType teacherAbilityType;

        ProjectSchoolNs.SchoolNs.MoneyUseType moneyUseType;

        [ShowIf("modifyType", ModifyType.EffectNature)]
        public Vector2 Nature;

        [ShowIf("ShowValueFloat")]
        public float value;
        public bool SpecificInformation;

        /// <summary>
        /// With SpecificInformation, money and reputation show the signed amount; otherwise only
        /// gain or loss wording appears, and 0 counts as loss.
        /// </summary>
        public override string getEventMessage(CharacterEntity character)
        {
            string text = "";
            switch (modifyType)
            {
                case ModifyType.EffectMoney:
                    text = SpecificInformation ? I18nMgr.GetFormartText("资金{0}", "资金{0}", value) : value > 0 ? I18nMgr.GetText("资金获得") : I18nMgr.GetText("资金损失");
                    break;
                case ModifyType.EffectReputation:
                    text = SpecificInformation ? I18nMgr.GetFormartText("名望{0}", "名望{0}", value) : value > 0 ? I18nMgr.GetText("名望获得") : I18nMgr.GetText("名望损失");
                    break;
                case ModifyType.ModifySecondProperty:
                    {
                        var knowText = TextTable.CategoryTypeKnowledgeText(secondPropertyType);

                        // A null character contributes an empty name, because concatenating null
                        // yields empty text.
                        text = character?.Name + (SpecificInformation ? knowText + ProjectSchoolNs.UtilitiesNs.TextUtil.AddOrMinus(value) : value > 0 ? I18nMgr.GetFormartText("{0}增加", "{0}增加", knowText) : I18nMgr.GetFormartText("{0}减少", "{0}减少", knowText));
                    }
                    break;
                case ModifyType.ModifyBaseProperty:
                    {
                        var apText = TextTable.BasePropertyDicText(basePropertyType);
                        text = SpecificInformation ? apText + ProjectSchoolNs.UtilitiesNs.TextUtil.AddOrMinus(value) : value > 0 ? I18nMgr.GetFormartText("{0}增加", "{0}增加", apText) : I18nMgr.GetFormartText("{0}减少", "{0}减少", apText);
                    }
                    break;
                case ModifyType.EffectNature:
                    text += character?.CharacterInfo.CharacterName;
                    // Each nature axis adds an intensity word by magnitude: up to 0.5, up to 1 and
                    // up to 2 pick three different words, above 2 adds none. Nature.x = -0.8 gives
                    // the second word plus the weakening word, and an axis of 0 adds nothing.
                    if (Nature.x != 0)
                    {
                        float n = Mathf.Abs(Nature.x);
                        if (n <= 0.5f) text += I18nMgr.GetText("略微");
                        else if (n <= 1f) text += I18nMgr.GetText("明显");
                        else if (n <= 2f) text += I18nMgr.GetText("显著");

                        text += Nature.x > 0 ? I18nMgr.GetText("变强势") : I18nMgr.GetText("变弱势");
                    }
                    if (Nature.y != 0)
                    {
                        float n = Mathf.Abs(Nature.y);
                        if (n <= 0.5f) text += I18nMgr.GetText("略微");
                        else if (n <= 1f) text += I18nMgr.GetText("明显");
                        else if (n <= 2f) text += I18nMgr.GetText("显著");

                        text += Nature.y > 0 ? I18nMgr.GetText("变好") : I18nMgr.GetText("变坏");
                    }
                    break;
                case ModifyType.ModifyStaffAbility:
                    {
                        var apText = TextTable.StaffAbilityTypeDicText(teacherAbilityType);
                        // The direction text is built first and replaced by the name plus the
                        // signed amount when SpecificInformation is set.
                        text = value > 0 ? I18nMgr.GetFormartText("{0}增加", "{0}增加", apText) : I18nMgr.GetFormartText("{0}减少", "{0}减少", apText);
                        text = SpecificInformation ? apText + ProjectSchoolNs.UtilitiesNs.TextUtil.AddOrMinus(value) : text;
                    }
                    break;
                case ModifyType.ManageDifficult:
                    // Positive values get an explicit "+", negative ones carry their own "-", and
                    // 0 shows as "0" with no sign.
                    text = value > 0 ? I18nMgr.GetText("管理难度") + "+" + value.ToString() : I18nMgr.GetText("管理难度") + value.ToString();
                    break;
                default:break;
            }

            return text;
        }

        public override void Invoke(CharacterEntity character)
        {
            switch (modifyType)
            {
                case ModifyType.EffectMoney:
                    // The amount is truncated toward zero: 2.7 gives 2 and -2.7 gives -2.
                    character.EffectMoney((int)value, moneyUseType);
                    break;
                case ModifyType.EffectReputation:
                    break;
                case ModifyType.ModifySecondProperty:
                    {
                        // Only characters whose Job is a Student gain knowledge; others are left
                        // unchanged.
                        var student = character.Job as ProjectSchoolNs.CharacterNs.Student;
                        if (student != null)
                            student.AddKnowledgeAndShowIcon(secondPropertyType, value);
                    }
                    break;
                case ModifyType.ModifyBaseProperty:
                    character.ModifyBaseProperty(value, basePropertyType);
                    // Statue gains are also added to statueBuff at the index given by the property
                    // type's enum number.
                    if (isStatue)
                    {
                        character.CharacterInfo.statueBuff[(int)basePropertyType] += value;
                    }
                    break;
                case ModifyType.EffectNature:
                    character.ModifyNature(Nature);
                    break;
                case ModifyType.ModifyStaffAbility:
                    {
                        // Only jobs that are Staff, read through CharacterInfo, are modified.
                        var staff = character.CharacterInfo.Job as ProjectSchoolNs.CharacterNs.Staff;
                        if (staff != null)
                            staff.ModifyStaffAbility(value, teacherAbilityType);
                    }
                    break;
                case ModifyType.ManageDifficult:

                    // Each call registers another additive modifier of value on the management
                    // difficulty.
                    character.CharacterInfo.ManagementDifficulty.RegisterModifier(new FrameworkNs.PlusFloatPropertyModifier(value));
                    break;
                default:
                    break;
            }
        }

        public override string getEventMessage()
        {
            return getEventMessage(null);
        }

        /// <summary>
        /// Only knowledge changes have an icon, the category's own; every other type returns null.
        /// </summary>
        public override Sprite GetIcon()
        {
            if (modifyType == ModifyType.ModifySecondProperty)
            {
                return ProjectSchoolNs.AssetNs.SpriteTable.GetCatgoryIcon(secondPropertyType);
            }
            return null;
        }

        /// <summary>
        /// Truncates value toward zero, as the money change does.
        /// </summary>
        public override int GetValue()
        {
            return (int)value;
        }

        public override void SetValue(float value)
        {
            this.value = value;
        }

        public override string GetTextWithSprite()
        {
            return base.GetTextWithSprite();
        }
    }
}
