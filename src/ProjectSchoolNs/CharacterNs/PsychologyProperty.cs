/*
 * Defines a psychology trait backed by the "Psychology" config block, whose value is set to 1 on
 * setup.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class PsychologyProperty : CommonCharacterConfigProperty_Float
    {
        private class ComfortablePropertyFactory : CommonPropertyFactory<PsychologyProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.Psychology;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Psychology"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 1f;
        }

        /// <summary>
        /// Both update hooks are empty, so the value stays at whatever setup or other code assigns,
        /// and this trait adds no satisfaction modifier of its own.
        /// </summary>
        protected override void UpdateValue(float deltaTime)
        {

        }

        protected override void UpdateSatisfaction(float deltaTime)
        {

        }
    }
}
