/*
 * Forwards framework log entries to Unity's Debug console when Enable is set, choosing the Debug
 * method by log type and passing the context object along.
 */
using FrameworkNs.LogNs;
using UnityEngine;
using LogType = FrameworkNs.LogNs.LogType;

namespace ProjectSchoolNs.FrameworkExNs
{
    public class LoggerHandler : ILoggerHandler
    {
        public bool Enable { get; set; }
        public LoggerHandler(bool enable)
        {
            this.Enable = enable;
        }

        public void Log(LogArgs logArgs)
        {
            if (!Enable)
            {
                return;
            }

            // Content is used as a format string only when Parameter is non-null.
            var content = logArgs.Parameter == null ? logArgs.Content : string.Format(logArgs.Content, logArgs.Parameter);

            // An Exception entry logs logArgs.Exception and ignores the content; log types outside
            // these four cases print nothing.
            switch (logArgs.LogType)
            {
                case LogType.Info:
                    Debug.Log(content, logArgs.Context);
                    break;
                case LogType.Warning:
                    Debug.LogWarning(content, logArgs.Context);
                    break;
                case LogType.Error:
                    Debug.LogError(content, logArgs.Context);
                    break;
                case LogType.Exception:
                    Debug.LogException(logArgs.Exception, logArgs.Context);
                    break;
            }
        }
    }
}
