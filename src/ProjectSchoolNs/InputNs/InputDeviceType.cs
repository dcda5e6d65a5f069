namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// Additional UI input type as differ from InputDeviceMask
    /// </summary>
    public enum InputDeviceType
    {
        None,
        KeyboardMouse,
        PlayStation,
        Switch,
        Xbox,
    }
}
