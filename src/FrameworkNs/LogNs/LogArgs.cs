using System;

namespace FrameworkNs.LogNs
{
    /// <summary>
    /// One log entry for an ILoggerHandler. When Parameter is set, Content is a format string for
    /// it; an exception entry carries only the exception.
    /// </summary>
    public readonly struct LogArgs
    {
        public LogType LogType { get; }
        public string Content { get; }
        public object[] Parameter { get; }
        public UnityEngine.Object Context { get; }
        public Exception Exception { get; }

        public LogArgs(LogType logType, string content, UnityEngine.Object context)
            : this(logType, content, null, context)
        {
        }

        public LogArgs(LogType logType, string content, object[] parameter)
            : this(logType, content, parameter, null)
        {
        }

        public LogArgs(LogType logType, string content, object[] parameter, UnityEngine.Object context)
        {
            LogType = logType;
            Content = content;
            Parameter = parameter;
            Context = context;
            Exception = null;
        }

        public LogArgs(Exception exception, UnityEngine.Object context)
        {
            LogType = LogType.Exception;
            Content = exception?.Message;
            Parameter = null;
            Context = context;
            Exception = exception;
        }
    }
}
