/*
 * Groups settings so that one call to Apply, Revert or Reset reaches every added property in
 * insertion order. Because the container is itself a setting, containers can nest.
 */
using System.Collections.Generic;

namespace FrameworkNs.SettingNs
{
    /// <summary>
    /// Settings applied, reverted and reset together, in the order they were added.
    /// </summary>
    public class SettingPropertyContainer : ISettingProperty
    {
        private readonly List<ISettingProperty> properties = new List<ISettingProperty>();

        /// <summary>
        /// There is no duplicate check, so a property added twice gets every call twice. The
        /// argument is returned with its own type so it can be kept in a field.
        /// </summary>
        public T AddProperty<T>(T property) where T : ISettingProperty
        {
            properties.Add(property);
            return property;
        }

        public void Revert()
        {
            foreach (var property in properties)
            {
                property.Revert();
            }
        }

        public void Apply()
        {
            foreach (var property in properties)
            {
                property.Apply();
            }
        }

        public void Reset()
        {
            foreach (var property in properties)
            {
                property.Reset();
            }
        }
    }
}
