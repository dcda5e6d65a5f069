/*
 * Accessibility score that starts at 0 at setup and has no drift of its own, because UpdateValue
 * is empty. Each update applies a satisfaction modifier carrying the current value while that
 * value is below the threshold, and removes the modifier otherwise. Shutdown removes the modifier
 * as well. The nested factory marks its products as the Accessibility type and reads the config
 * block named "Accessibility".
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class AccessibilityProperty : CommonCharacterConfigProperty_Float
    {
        protected override void OnSetup()
        {
            base.OnSetup();
            // Runs after base setup and overwrites any deserialized value, so each setup begins
            // from 0.
            value = 0;
        }

        protected override void UpdateValue(float deltaTime)
        {
            
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            if (value < SatisfactionThreshold)
            {
                characterEntity.SetSatisfactionMdify(config.Satisfaction, value);
            }
            else
            {
                characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
            }
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
        }

        private class AccessibilityPropertyFactory : CommonCharacterConfigProperty_Float.CommonPropertyFactory<AccessibilityProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.Accessibility;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                // The dictionary indexer throws if no block with this name was loaded.
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Accessibility"];
            }
        }
        
    }
}
