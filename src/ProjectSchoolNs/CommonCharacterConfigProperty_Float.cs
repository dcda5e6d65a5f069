/*
 * Float property driven by a CustomPropertyConfigBlock that its factory assigns at creation. Each
 * update picks a rate factor from the value band, runs the subclass's UpdateValue, then updates
 * satisfaction and behaviour when the config has them. UpdateBehaviour keeps at most one behaviour
 * instance on the owner. It eases priority toward a curve target, or fixes it while that behaviour
 * is running, then adds the module's order offset. It creates the behaviour once priority is
 * positive and removes it when the target drops to zero or below, unless the behaviour is current.
 * Shutdown removes the configured satisfaction modifier and behaviour.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public abstract class CommonCharacterConfigProperty_Float : CharacterCustomProperty_Float
    {
        protected CharacterBehaviourInstance behaviour;
        /// <summary>
        /// Carried between updates; it is set to −10 when the behaviour finishes.
        /// </summary>
        public    float                      behaviourPriority;
        protected internal CustomPropertyConfigBlock config;
        /// <summary>
        /// While true, UpdateBehaviour stops before changing priority; the removal for a
        /// non-positive target still runs first.
        /// </summary>
        public    bool                       pauseUpdatingBehaviour;
        /// <summary>
        /// Scales the configured threshold; for example, base 0.3 × 2 gives 0.6.
        /// </summary>
        public    float                      SatisfactionThresholdFactor = 1;
        protected FacilityService[]          servicesToFind;

        public CustomPropertyConfigBlock Config => config;

        /// <summary>
        /// Reads only the first service, so it needs Setup to have filled servicesToFind with at
        /// least one entry. It evaluates that service's speed curve at the service's current
        /// runtime proportion.
        /// </summary>
        public float serviceCoefficient
        {
            get
            {
                var serviceConfig = servicesToFind[0];
                var runtimeDatum  = Module<FacilityServiceModule>.Instance.runtimeData[serviceConfig.Id];
                return serviceConfig.CharacterPPTinteractSpeedCurve.Evaluate(runtimeDatum.GetProportion());
            }
        }

        public float valueToDisplay
        {
            get
            {
                // Normalizes by the range's upper bound and then applies inversion; for example,
                // 30 with range.y 100 gives 0.3, or 0.7 when inverted.
                float value = this.value / config.propertyRange.y;
                if (config.invertValue)
                {
                    value = 1f - value;
                }

                return value;
            }
        }

        /// <summary>
        /// Unlike valueToDisplay, this does not normalize, so inversion is 1 − value on the raw
        /// number.
        /// </summary>
        public float correctValue
        {
            get
            {
                if (!config.invertValue)
                {
                    return value;
                }
                return 1 - value;
            }
        }

        public override float InfectIntensity => config.InfectIntensity;
        public          float SatisfactionThreshold  => config.baseSatisfactionThreshold * SatisfactionThresholdFactor;

        protected override void OnSetup()
        {
            base.OnSetup();
            // Computed once per setup. Subclasses override GetServicesToFind to supply a different
            // list.
            servicesToFind = GetServicesToFind();
        }

        public virtual void AddBehaviourPriority(float value)
        {
            behaviourPriority += value;
        }

        public void MulBehaviourPriority(float value_behaviourPriority)
        {
            behaviourPriority *= value_behaviourPriority;
        }

        public void SetBehaviourPriority(float value_behaviourPriority)
        {
            behaviourPriority = value_behaviourPriority;
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            // Removes the modifier only when the selected config actually has one; behaviour id 0
            // means no behaviour to remove.
            SatisfactionModifyerConfig config_Satisfaction = config.Satisfaction.SatisfactionModifyer;
            if (config_Satisfaction != null)
            {
                characterEntity.RemoveSatisfactionModifyer(config_Satisfaction);
            }

            if (config.BehaviourId != 0)
            {
                characterEntity.RemoveBehaviourById(config.BehaviourId);
            }
        }

        protected override void OnUpdate(float deltaTime)
        {
            // Requires at least five entries. Values below 0.1 use [4], below 0.3 use [3], below
            // 0.5 use [2], below 0.75 use [1], and the rest use [0]; for example, 0.4 selects [2].
            if (config.facorByValue != null && config.facorByValue.Length > 4)
            {
                if (value < 0.1f)
                {
                    SelfValueRateFactor.RawValue = config.facorByValue[4];
                }
                else if (value < 0.3f)
                {
                    SelfValueRateFactor.RawValue = config.facorByValue[3];
                }
                else if (value < 0.5f)
                {
                    SelfValueRateFactor.RawValue = config.facorByValue[2];
                }
                else if (value < 0.75f)
                {
                    SelfValueRateFactor.RawValue = config.facorByValue[1];
                }
                else
                {
                    SelfValueRateFactor.RawValue = config.facorByValue[0];
                }
            }

            
            
            UpdateValue(deltaTime);
            // Satisfaction id 0 means the config has no satisfaction.
            if (config.Satisfaction.Id != 0)
            {
                UpdateSatisfaction(deltaTime);
            }

            if (config.BehaviourId != default)
            {
                UpdateBehaviour(deltaTime);
            }
        }

        protected abstract void UpdateValue(float deltaTime);
        protected abstract void UpdateSatisfaction(float deltaTime);

        protected virtual void UpdateBehaviour(float deltaTime)
        {
            // The curve gives the target priority for the current value.
            float target_priority = config.priorityByPropertyValue.Evaluate(value);
            // A behaviour reference left over from another entity is dropped, so a fresh one is
            // added for this owner.
            if (behaviour != null && behaviour.CharacterEntity != characterEntity)
            {
                //如果来自以前的ChararacterEntity, 无视之。
                behaviour = null;
            }

            // When the target is non-positive and a behaviour exists that is not currently
            // running, it is removed and the rest of the update is skipped.
            if (target_priority <= 0 && behaviour != null && behaviour != characterEntity.currentBehaviour)
            {
                //小于0时: 如果有, 移除行为(除非这是实体正在做的行为, 后面再检测结束状态即可)
                characterEntity.RemoveBehaviour(behaviour);
                return;
            }

            if (pauseUpdatingBehaviour)
            {
                return;
            }

            // While this behaviour is the one running, priority does not ease. It is either the
            // configured override or a service priority picked from correctValue: above 0.5
            // normal, above 0.1 urgent, otherwise final.
            if (behaviour != null && behaviour == characterEntity.currentBehaviour)
            {
                if (config.overridePriority > 0)
                {
                    behaviourPriority = config.overridePriority;
                }
                else
                {
                    behaviourPriority = correctValue switch
                    {
                        //警报阈值附近
                        > 0.5f => Module<FacilityServiceModule>.Instance.Config.normalServicePriority,
                        //警报阈值
                        > 0.1f => Module<FacilityServiceModule>.Instance.Config.ugentServicePriority,
                        //浓度为0的警报阈值
                        _      => Module<FacilityServiceModule>.Instance.Config.finalServicePriority,
                    };
                }
            }
            else
            {
                // Moves toward the target by at most priorityLerpSpeed per second; for example,
                // from 0 toward 5 at speed 2 with a 0.5 s step gives 1.
                behaviourPriority = Mathf.MoveTowards(behaviourPriority, target_priority, deltaTime * config.priorityLerpSpeed);
            }

            // The order offset is zero or below, so lower-order blocks end up slightly ahead when
            // priorities tie.
            behaviourPriority += config.deltaPriority;

            // A non-positive priority neither adds a behaviour nor updates an existing one's
            // priority.
            if (behaviourPriority > 0)
            {
                if (behaviour == null)
                {
                    behaviour = characterEntity.AddBehaviourGroupById(config.BehaviourId, setPriority: behaviourPriority);

                    if (behaviour != null)
                    {
                        // Subscribed once per created instance, so a finish clears the reference
                        // and resets the priority.
                        behaviour.OnBehaviourFinish += OnBehaviourEnd;
                    }
                }
                else
                {
                    behaviour.Priority = behaviourPriority;
                }

                if (behaviour != null)
                {
                    // Refreshes the behaviour's "Services" memory entry on every update with a
                    // positive priority.
                    behaviour.Memory.SetPorperty("Services", servicesToFind);
                }
            }
        }

        /// <summary>
        /// By default a single-element array holding the config's service.
        /// </summary>
        protected virtual FacilityService[] GetServicesToFind()
        {
            return new[] { config.service };
        }

        protected virtual void OnBehaviourEnd()
        {
            // A behaviour is added again only after priority climbs back above zero.
            behaviourPriority = -10f;
            behaviour = null;
        }
        
        public abstract class CommonPropertyFactory<TProperty> : FloatPropertyFactory<TProperty>
            where TProperty : CommonCharacterConfigProperty_Float, new()
        {
            protected override void OnCreateProperty(TProperty property)
            {
                // The factory's Config cast to the block type; null if it is some other block
                // kind.
                property.config = Config as CustomPropertyConfigBlock;
            }
        }
    }
}
