namespace FrameworkNs.SettingNs
{
    /// <summary>
    /// A group of settings saved to its own file by the SettingManager.
    /// </summary>
    public interface ISetting
    {
    }
}
