namespace FrameworkNs.LogNs
{
    /// <summary>
    /// Writes the log entries of the loggers somewhere.
    /// </summary>
    public interface ILoggerHandler
    {
        bool Enable { get; set; }

        void Log(LogArgs logArgs);
    }
}
