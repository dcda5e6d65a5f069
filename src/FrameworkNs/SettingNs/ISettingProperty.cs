namespace FrameworkNs.SettingNs
{
    /// <summary>
    /// A setting that is edited before it takes effect: Apply makes the edit the value, Revert
    /// drops the edit, Reset sets the edit back to the default.
    /// </summary>
    public interface ISettingProperty
    {
        void Revert();

        void Apply();

        void Reset();
    }
}
