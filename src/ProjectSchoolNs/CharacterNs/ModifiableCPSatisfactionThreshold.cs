/*
 * An effect that sets the satisfaction threshold factor of one float custom property to Value on
 * each tick and restores it to 1 when it ends.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.Core.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public class ModifiableCPSatisfactionThreshold : EffectData
    {
        /// <summary>
        /// Selects which custom property is changed; characters without that property are left
        /// untouched.
        /// </summary>
        public CharacterCustomPropertyType templete;

        public float Value;
        public override Sprite GetIcon()
        {
            return AssetNs.SpriteTable.GetSprite("Icon_SatisfactionGood");
        }

        public override string GetInfo()
        {
            return Framework.I18nMgr.GetText("属性触发满意度的阈值变化");
        }

        public override void OnTick(CharacterEntity character)
        {
            character.TryGetCharacterCustomProperty(templete, out CommonCharacterConfigProperty_Float f);
            if (f != null)
            {
                // This assigns rather than multiplies, so repeated ticks leave the same result,
                // e.g. Value 0.8 stays 0.8 after any number of ticks.
                f.SatisfactionThresholdFactor = this.Value;
            }
        }

        public override void OnEnd(CharacterEntity character)
        {
            character.TryGetCharacterCustomProperty(templete, out CommonCharacterConfigProperty_Float f);
            if (f != null)
            {
                // Resets to 1, not to whatever factor the property had before this effect.
                f.SatisfactionThresholdFactor = 1;
            }
        }
    }
}
