namespace FrameworkNs.LogNs
{
    /// <summary>
    /// The kind of a log entry. Log is another name for Info.
    /// </summary>
    public enum LogType
    {
        Info = 0,
        Log = Info,
        Warning,
        Error,
        Assert,
        Exception,
    }
}
