namespace FrameworkNs
{
    /// <summary>
    /// What a frame call belongs to; calls of any scope but Global are dropped by ClearScope.
    /// </summary>
    public enum TimerScope
    {
        Global,
        Scene,
        Map,
    }
}
