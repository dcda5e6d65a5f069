/*
 * Keeps one per-character value of type T, serialized by Unity, and runs it through the
 * ICharacterCustomProperty lifecycle. Each explicit interface method (Setup, Shutdown, DayStart,
 * Update, DayEnd) forwards to a protected virtual hook, and subclasses override those hooks. Setup
 * stores the owning entity before OnSetup runs, so every hook can use characterEntity. The self
 * rate factor is a Property<float>, which is mirrored through a plain serialized float in the
 * serialization callbacks. The rate actually applied is that self factor times the factory's
 * global rate.
 */
using System;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [PersistentObject]
    [Serializable]
    public abstract class AbstractCharacterProperty<T> : ICharacterCustomProperty, ISerializationCallbackReceiver
    {
        [SerializeField] protected T                     value;
        protected                  CharacterEntity       characterEntity;
        public                     T                     Value => value;
        public                     bool                  isDestroy                                { get; set; }
        public                     CharacterEntity       Owner                                    => characterEntity;
        public                     CharacterCustomPropertyType     PropertyType                             { get; set; }
        public                     AbstractCharacterPropertyFactory Factory { get; set; }
        /// <summary>
        /// Product of the per-instance factor and the factory-wide factor, for example 0.5 × 2 = 1.
        /// Reading it needs Factory to be assigned.
        /// </summary>
        public                     float                 FinalValueRate => SelfValueRateFactor.Value * Factory.GlobalValueRate.Value;
        public                     float                 SelfValueRate => SelfValueRateFactor.Value;
        public                     float                 GlobalValueRate => Factory.GlobalValueRate.Value;
        public virtual              float InfectIntensity => 0;

        /// <summary>
        /// Every mutator in the derived classes follows this pattern: write the field, then fire
        /// OnSetValue once.
        /// </summary>
        public void SetValue(T value)
        {
            this.value = value;
            OnSetValue();
        }

        protected virtual void OnSetValue()
        {
        }

        /// <summary>
        /// Copies the config block's ValueRate into the self factor, so Factory must be set before
        /// Setup runs. Overrides call base first so the config rate is in place before their own
        /// setup.
        /// </summary>
        protected virtual void OnSetup()
        {
            if (Factory.Config != null)
            {
                SelfValueRateFactor.RawValue = Factory.Config.ValueRate;
            }
        }

        protected virtual void OnShutdown()
        {
        }

        protected virtual void OnUpdate(float deltaTime)
        {
        }

        protected virtual void OnDayStart()
        {
        }

        protected virtual void OnDayEnd()
        {
        }

        void ICharacterCustomProperty.Setup(CharacterEntity characterEntity)
        {
            // Assigned before OnSetup so that setup overrides can already use the owner.
            this.characterEntity = characterEntity;
            OnSetup();
        }

        void ICharacterCustomProperty.Shutdown()
        {
            OnShutdown();
        }

        void ICharacterCustomProperty.DayStart()
        {
            OnDayStart();
        }

        void ICharacterCustomProperty.Update(float deltaTime)
        {
            OnUpdate(deltaTime);
        }

        void ICharacterCustomProperty.DayEnd()
        {
            OnDayEnd();
        }

        /// <summary>
        /// Boxed copy of the value for callers that only know the non-generic interface.
        /// </summary>
        object ICharacterCustomProperty.Value => value;

        public Property<float> SelfValueRateFactor { get; private set; } = new Property<float> { RawValue = 1 };

        /// <summary>
        /// Serialized mirror of SelfValueRateFactor.RawValue.
        /// </summary>
        [SerializeField] private float selfValueRateFactor = 1;

        public virtual void OnBeforeSerialize()
        {
            // Falls back to 1, the neutral factor, when the property object is absent.
            selfValueRateFactor = SelfValueRateFactor?.RawValue ?? 1;
        }

        public virtual void OnAfterDeserialize()
        {
            // Recreates the factor if it is missing, then restores the saved raw value into it.
            if (SelfValueRateFactor == null)
            {
                SelfValueRateFactor = new Property<float>()
                {
                    RawValue = 1
                };
            }
            SelfValueRateFactor.RawValue = selfValueRateFactor;
        }
    }
}
