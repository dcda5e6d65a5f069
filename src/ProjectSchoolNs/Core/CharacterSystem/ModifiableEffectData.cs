/*
 * Lets an effect raise or scale one of four base character properties while it lasts. `OnTick`
 * builds a property modifier on first use and registers it on the character's base property.
 * `OnEnd` unregisters that same instance. `GetInfo`, `GetIcon` and `GetValueText` describe the
 * effect for display. The percentage modifier below multiplies a value, but never lets a nonzero
 * change shrink below one whole unit.
 */
using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs.Core.CharacterSystem
{
    using FrameworkNs;
    using ProjectSchoolNs.AssetNs;
    using UnityEngine;
    using Zennerix.CharacterSystem;

    public class ModifiableEffectData : EffectData
    {
        public BasePropertyType type;
        public int modifySort;
        public Method calculation;

        /// <summary>
        /// Created lazily by the first `OnTick` and reused afterwards, so `OnEnd` can remove
        /// exactly the instance that was registered. Its factor is the `value` read on that first
        /// tick.
        /// </summary>
        private FrameworkNs.IPropertyModifier<float> modifier;

        public override string GetInfo()
        {
            var stringBuilderScope = StringUtility.NewStringBuilderScope();
            // A type outside these four cases adds no text, so the result is an empty string.
            switch (type)
            {
                case BasePropertyType.Perceptivity:
                    stringBuilderScope += Framework.I18nMgr.GetText("感知");
                    break;
                case BasePropertyType.Intelligence:
                    stringBuilderScope += Framework.I18nMgr.GetText("智力");
                    break;
                case BasePropertyType.Memory:
                    stringBuilderScope += Framework.I18nMgr.GetText("记忆");
                    break;
                case BasePropertyType.Corporeity:
                    stringBuilderScope += Framework.I18nMgr.GetText("体质");
                    break;
            }
            return stringBuilderScope.ToStringAndDispose(); 
        }

        public override Sprite GetIcon()
        {
            return SpriteTable.GetBasePropertyIcon(type, SpriteTable.Size.small);
        }
        
        public override string GetValueText()
        {
            switch (calculation)
            {
                case Method.Add:
                    // Positive values get a plus sign; any other value gets a minus sign and its
                    // absolute value, e.g. -3 reads "-3".
                    return value > 0 ? string.Format("+{0}", value) : string.Format("-{0}", Mathf.Abs(value));
                case Method.Mutiply:
                    // The factor is shown as its distance from 1 in whole percent: 1.2 reads
                    // "+20%", 0.75 reads "-25%".
                    return value > 1 ? string.Format("+{0}%", Mathf.RoundToInt(Mathf.Abs(1 - value) * 100)) : string.Format("-{0}%",Mathf.RoundToInt(Mathf.Abs(1 - value) * 100));
            }
            return "";
        }

        public override void OnTick(CharacterEntity character)
        {
            switch (calculation)
            {
                case Method.Add:
                    // For a calculation other than `Add` or `Mutiply`, no modifier is ever made,
                    // and `OnEnd` then does nothing.
                    modifier ??= new PlusFloatPropertyModifier(value);
                    character.CharacterInfo.SetBasePropertyModifiable(type, true, modifier);
                    break;
                case Method.Mutiply:
                    modifier ??= new PercentageFloatPropertyModifier(value);
                    character.CharacterInfo.SetBasePropertyModifiable(type, true, modifier);
                    break;
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            if (modifier != null)
            {
                // The null check covers effects that ended before their first tick.
                character.CharacterInfo.SetBasePropertyModifiable(type, false, modifier);
            }
        }
    }

    public class PercentageFloatPropertyModifier : FrameworkNs.FloatPropertyModifier
    {
        public float Percentage;
        public PercentageFloatPropertyModifier(float value)
        {
            this.Percentage = value;
        }
        
        /// <summary>
        /// When the scaled change is nonzero but smaller than 1, the result moves exactly one unit
        /// toward r. For example, 5 × 1.1 gives 5.5, a change of 0.5, so 6 is returned; 20 × 1.1
        /// gives 22, which is returned as is; a factor of 1 returns the value unchanged.
        /// </summary>
        public override float ApplyModify(float value)
        {
            float r = value * this.Percentage;
            float delta = Mathf.Abs(r - value);
            if (delta < 1)
            {
                return delta == 0 ? value : value + Mathf.Sign(r - value);
            }
            else
            {
                return r;
            }
        }
    }
}
