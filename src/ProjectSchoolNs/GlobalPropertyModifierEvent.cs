/*
 * A revertable event that registers modifier on the global float property chosen by propertyEnum
 * when invoked, and unregisters it on Revert.
 */
using FrameworkNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class GlobalPropertyModifierEvent : RevertableGameEvent
    {
        public MathFloatPropertyModifier modifier;

        public GlobalPropertyEnum propertyEnum;

        Property<float> GetProperty()
        {
            switch (propertyEnum)
            {
                case GlobalPropertyEnum.DispatchSpeed: return Module<DispatchModule>.Instance.speedProperty;
                case GlobalPropertyEnum.StatueAttraction: return Module<MapModule>.Instance.MapFurnitureSubModule.extraStatueAttraction;
                // Any other enum value maps to no property, so both Invoke and Revert do nothing.
                // Revert looks the property up again, so propertyEnum must not change between the
                // two calls.
                default: return null;
            }
        }

        public override void Invoke()
        {
            GetProperty()?.RegisterModifier(modifier);
        }

        public override void Revert()
        {
            GetProperty()?.UnregisterModifier(modifier);
        }
    }
}
