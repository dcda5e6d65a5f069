/*
 * A float property that starts at 1 on setup and falls each update by deltaTime × FinalValueRate ×
 * speedFactor, clamped to 0..1. While the value is below the configured threshold, the
 * satisfaction modifier is set with the current value, and at or above it the modifier is removed.
 * The modifier is also removed on shutdown. The config block is found under the key "NoJob", and
 * without it the value only decays.
 */
using System;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 同学无所事事：没有班级的学生身上的状态，1 为刚开始闲着。
    /// 闲置越久值越低，低于阈值时降低满意度；分到班级后由提醒移除
    /// </summary>
    [Serializable]
    public class NoJobProperty : CharacterCustomProperty_Float
    {
        [Serializable]
        public class NoJobPropertyConfig : ICustomPropertyConfigBlock
        {
            /// <summary>
            /// Must match the key "NoJob" that InitConfig looks up.
            /// </summary>
            public string Name = "NoJob";
            public float valueRate;
            public SatisfactionModifyerSelecterV2 Satisfaction;
            /// <summary>
            /// The satisfaction modifier is active only while the value is strictly below this.
            /// </summary>
            public float satisfactionThreshold = 0.5f;
            public I18nText description;

            public string ConfigName => Name;
            public float ValueRate => valueRate;
        }

        private class NoJobPropertyFactory : FloatPropertyFactory<NoJobProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.NoJobProperty;
            public override object DefaultPropertyValue => 1f;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                // The lookup result is ignored, so a missing entry gives a null config. The Config
                // cast is also null when the block is another type, and the updates then skip
                // satisfaction.
                FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic.TryGetValue("NoJob", out var config);
                return config;
            }
        }

        private NoJobPropertyConfig Config => Factory.Config as NoJobPropertyConfig;

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 1f;
        }

        protected override void OnUpdate(float deltaTime)
        {
            // With a value of 1, a rate of 0.01, a speed of 1 and a deltaTime of 10, the value
            // becomes 0.9. It reaches the 0.5 threshold after 50 units of accumulated deltaTime.
            this.value = Mathf.Clamp01(this.value - deltaTime * this.FinalValueRate * this.speedFactor.Value);
            var config = Config;
            // A modifier Id of 0 means none is configured; the decay above still happens.
            if (config == null || config.Satisfaction.Id == 0)
            {
                return;
            }
            if (this.value < config.satisfactionThreshold)
            {
                // Passes the current value on every update, so the modifier follows the value as
                // it keeps falling.
                this.characterEntity.SetSatisfactionMdify(config.Satisfaction, this.value);
            }
            else
            {
                this.characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
            }
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            var config = Config;
            if (config != null && config.Satisfaction.Id != 0)
            {
                this.characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
            }
        }
    }
}
