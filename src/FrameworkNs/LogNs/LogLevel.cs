namespace FrameworkNs.LogNs
{
    /// <summary>
    /// How much a logger lets through; each level lets through itself and every level below it.
    /// </summary>
    public enum LogLevel
    {
        None,
        Error,
        Warning,
        Log,
        Debug,
    }
}
