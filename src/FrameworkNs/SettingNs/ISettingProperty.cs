namespace FrameworkNs.SettingNs
{
    /// <summary>
    /// A setting that is edited before it takes effect: Apply makes the edit the value, Revert
    /// drops the edit, Reset makes the default the edit and the value.
    /// </summary>
    public interface ISettingProperty
    {
        void Revert();

        void Apply();

        void Reset();
    }
}
