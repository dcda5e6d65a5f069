/*
 * Multiplies a student's study efficiency by `Value` while the effect lasts. `OnTick` keeps one
 * multiplying modifier, refreshes its factor and registers it on the student's study efficiency.
 * `OnEnd` unregisters it. Characters whose job is not `Student` are left untouched.
 */
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.Core.CharacterSystem
{
    using FrameworkNs;
    using ProjectSchoolNs.AssetNs;
    using Zennerix.CharacterSystem;
    using UnityEngine;

    public class ModifiableStudyEfficiencyData : EffectData
    {
        public float Value;
        private MathFloatPropertyModifier floatPropertyModifier;
 
        public override string GetInfo()
        {
            string text;
            // The sign of the offset from 1 picks the wording: 0.8 picks the "lower" key, 1.3 the
            // "raise" key, and exactly 1 the "unchanged" key.
            var offset = Value - 1;
            if (offset < 0)
            {
                text = Framework.I18nMgr.GetText("降低");
            }
            else if (offset > 0)
            {
                text = Framework.I18nMgr.GetText("提高");
            }
            else
            {
                text = Framework.I18nMgr.GetText("保持不变");
            }
            return Framework.I18nMgr.GetText("学习效率") + text;
        }
 

        public override string GetValueText()
        {
            // The shown number comes from Value, the applied factor; a factor of 1.2 reads "120%".
            return (Value * 100).ToString() + "%";
        }

        public override Sprite GetIcon()
        {
            return SpriteTable.GetSprite("I_icon_Course_00");
        }

        public override void OnTick(CharacterEntity character)
        {
            // The same modifier instance is kept across ticks. Its factor is rewritten every tick,
            // so a change to `Value` takes effect on the next tick.
            floatPropertyModifier ??= new MathFloatPropertyModifier();

            floatPropertyModifier.Value = Value;
            floatPropertyModifier.Type = MathFloatPropertyModifier.MathType.mutile;
            if (character.Job is ProjectSchoolNs.CharacterNs.Student student)
            {
                student.AppendStudyEfficiency.RegisterModifier(floatPropertyModifier);
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            // Removal happens only if the character is still a student and a modifier was ever
            // created.
            if (character.Job is ProjectSchoolNs.CharacterNs.Student student && floatPropertyModifier != null)
            {
                student.AppendStudyEfficiency.UnregisterModifier(floatPropertyModifier);
            }
        }
    }
}
