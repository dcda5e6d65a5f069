/*
 * Defines the factory side of character custom properties: each concrete factory names the
 * property type it serves, and the generic base builds new property instances that carry a
 * reference back to the factory. Init must run before Config is read, because Config stays null
 * until then. Init also puts GlobalValueRate back to 1.
 */
using FrameworkNs;

namespace ProjectSchoolNs.CharacterNs
{
    public abstract class AbstractCharacterPropertyFactory
    {
        public abstract object DefaultPropertyValue { get; }
        public abstract object PropertyAddition(System.Collections.Generic.IList<ICharacterCustomProperty> properties);
        public abstract CharacterCustomPropertyType PropertyType { get; }
        public abstract System.Type ProductType { get; }
        public abstract System.Type ValueType { get; }
        public abstract ICharacterCustomProperty CreateNewProperty();
        public ICustomPropertyConfigBlock Config { get; private set; }

        /// <summary>
        /// Init resets this to 1, so any change made before Init is lost.
        /// </summary>
        public Property<float> GlobalValueRate { get; } = new Property<float>() { RawValue = 1f };

        public virtual ICustomPropertyConfigBlock InitConfig()
        {
            return null;
        }

        public void Init()
        {
            this.Config = InitConfig();
            GlobalValueRate.RawValue = 1;
        }

        public void Setup()
        {
        }

        public void Shutdown()
        {
        }

        public void Dispose()
        {
        }
    }

    public abstract class AbstractCharacterPropertyFactory<TProperty, TValue> : AbstractCharacterPropertyFactory
        where TProperty : class, ICharacterCustomProperty, new()
    {
        /// <summary>
        /// Boxed default of TValue, for example 0f for float; the discipline and work stress
        /// factories override it.
        /// </summary>
        public override object DefaultPropertyValue => default(TValue);
        public override System.Type ProductType => typeof(TProperty);
        public override System.Type ValueType => typeof(TValue);

        public sealed override ICharacterCustomProperty CreateNewProperty()
        {
            // The property type and the factory back-reference are set before OnCreateProperty
            // runs, so the hook can already read both.
            var property = new TProperty() { PropertyType = this.PropertyType, Factory = this };
            OnCreateProperty(property);
            return property;
        }

        protected virtual void OnCreateProperty(TProperty property)
        {
        }
    }
}
