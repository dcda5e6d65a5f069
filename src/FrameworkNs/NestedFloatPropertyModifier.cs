namespace FrameworkNs
{
    /// <summary>
    /// A modifier that is itself a Property: the modifiers registered on modifierProperty are
    /// applied, in order, to the value of every Property this modifier is registered with. One
    /// shared instance lets a group of modifiers reach many properties at once.
    /// </summary>
    public class NestedFloatPropertyModifier : FloatPropertyModifier
    {
        public readonly Property<float> modifierProperty = new Property<float>();

        public override float ApplyModify(float value)
        {
            modifierProperty.RawValue = value;
            return modifierProperty.BufferdValue;
        }
    }
}
