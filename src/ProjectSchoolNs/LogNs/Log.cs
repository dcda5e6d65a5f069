/*
 * Provides the program's named loggers as lazily created static properties, and all of them
 * forward to one shared ILoggerHandler. Each InternalLogger filters by its own LogLevel, puts its
 * name in brackets in front of the message or format string, and passes a LogArgs to whatever
 * handler Log.LoggerHandler holds at the moment of the call. Replacing the handler therefore
 * redirects every logger already handed out. New loggers start at Debug in the editor and at Error
 * elsewhere, and each is recorded in a static list.
 */
using FrameworkNs.LogNs;
using FrameworkNs;
using ProjectSchoolNs.FrameworkExNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using ILogger = FrameworkNs.LogNs.ILogger;
using LogType = FrameworkNs.LogNs.LogType;

namespace ProjectSchoolNs.LogNs
{
    public static class Log
    {
        private class BlackLoggerAttribute : Attribute { }

        /// <summary>
        /// Represents one named output channel. Its LogLevel field is public, so callers can raise
        /// or lower the filter for each logger after it is created.
        /// </summary>
        public class InternalLogger : ILogger
        {
            public string Name;
            public LogLevel LogLevel;

            public InternalLogger(string name)
            {
                this.Name = name;
            }

            /// <summary>
            /// Drops the message when LogLevel is below LogLevel.Log. Otherwise a logger named X
            /// logging "hi" reaches the handler as "[X] hi", together with the context object.
            /// </summary>
            public void Log(string message, UnityEngine.Object context)
            {
                if (this.LogLevel < LogLevel.Log)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Log, $"[{Name}] {message}", context));
            }
            /// <summary>
            /// Gated at Warning, so it passes in more cases than Log calls only if Warning ranks
            /// below Log in the enum.
            /// </summary>
            public void LogWarning(string message, UnityEngine.Object context)
            {
                if (this.LogLevel < LogLevel.Warning)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Warning, $"[{Name}] {message}", context));
            }
            /// <summary>
            /// With LogLevel set to Error this call still passes, because Error &lt; Error is
            /// false.
            /// </summary>
            public void LogError(string message, UnityEngine.Object context)
            {
                if (this.LogLevel < LogLevel.Error)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Error, $"[{Name}] {message}", context));
            }
            /// <summary>
            /// Assertions share the Error threshold, so any logger that keeps errors also keeps
            /// assertions.
            /// </summary>
            public void LogAssert(string message, UnityEngine.Object context)
            {
                if (this.LogLevel < LogLevel.Error)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Assert, $"[{Name}] {message}", context));
            }

            /// <summary>
            /// Only the format string gets the name prefix. The parameters are handed to LogArgs
            /// unformatted, so formatting happens after this call.
            /// </summary>
            public void LogFormart(string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Log)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Log, $"[{Name}] {formart}", parameter));
            }
            public void LogWarningFormart(string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Warning)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Warning, $"[{Name}] {formart}", parameter));
            }
            public void LogErrorFormart(string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Error)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Error, $"[{Name}] {formart}", parameter));
            }
            public void LogAssertFormart(string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Error)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Assert, $"[{Name}] {formart}", parameter));
            }


            /// <summary>
            /// These overloads match the ones above with a context object added. The context comes
            /// first because a params array must be the last parameter.
            /// </summary>
            public void LogFormart(UnityEngine.Object context, string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Log)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Log, $"[{Name}] {formart}", parameter, context));
            }
            public void LogWarningFormart(UnityEngine.Object context, string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Warning)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Warning, $"[{Name}] {formart}", parameter, context));
            }
            public void LogErrorFormart(UnityEngine.Object context, string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Error)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(LogType.Error, $"[{Name}] {formart}", parameter, context));
            }
            public void LogAssertFormart(UnityEngine.Object context, string formart, params object[] parameter)
            {
                if (this.LogLevel < LogLevel.Error)
                {
                    return;
                }
                loggerHandler.Log(new LogArgs(LogType.Assert, $"[{Name}] {formart}", parameter, context));
            }


            /// <summary>
            /// Exceptions are filtered at the Error threshold but carry no name prefix, since
            /// LogArgs receives only the exception and the context.
            /// </summary>
            public void LogException(Exception e, UnityEngine.Object context)
            {
                if (this.LogLevel < LogLevel.Error)
                {
                    return;
                }

                loggerHandler.Log(new LogArgs(e, context));
            }
        }

        /// <summary>
        /// Setting this swaps the sink for every logger, including ones already created, because
        /// each call reads the static field when it runs. Assigning null makes any later call that
        /// passes its level check throw NullReferenceException.
        /// </summary>
        public static ILoggerHandler LoggerHandler
        {
            get => loggerHandler; set => loggerHandler = value;
        }

        /// <summary>
        /// Every logger uses this LoggerHandler instance until LoggerHandler is assigned.
        /// </summary>
        private static ILoggerHandler loggerHandler = new LoggerHandler(true);
        /// <summary>
        /// Each logger made by CreateLogger is appended here; nothing in this class removes
        /// entries.
        /// </summary>
        private static List<InternalLogger> loggers = new List<InternalLogger>();
        /// <summary>
        /// Sets the starting level from Application.isEditor: Debug inside the editor and Error in
        /// a built player. In a built player, errors, assertions and exceptions always pass the
        /// filter.
        /// </summary>
        private static InternalLogger CreateLogger(string name)
        {
            InternalLogger logger = new InternalLogger(name);
            logger.LogLevel = Application.isEditor ? LogLevel.Debug : LogLevel.Error;
            loggers.Add(logger);
            return logger;
        }

        private static ILogger logger;
        /// <summary>
        /// This name appears in brackets before each message from the default logger.
        /// </summary>
        private const string DefaultLoggerName = "默认";
        /// <summary>
        /// Created on first read and cached in the backing field, so later reads return the same
        /// instance.
        /// </summary>
        public static ILogger Logger => logger ?? (logger = CreateLogger(DefaultLoggerName));

        private static ILogger eLogger;
        [BlackLogger]
        private const string ELoggerName = "事件圈";
        /// <summary>
        /// Follows the same lazy pattern as Logger. Each property has its own backing field and
        /// name, so the loggers are separate objects that can carry different levels.
        /// </summary>
        public static ILogger ELogger => eLogger ?? (eLogger = CreateLogger(ELoggerName));

        private static ILogger fLogger;
        private const string FLoggerName = "家具";
        public static ILogger FLogger => fLogger ?? (fLogger = CreateLogger(FLoggerName));

        private static ILogger cLogger;
        private const string CLoggerName = "角色";
        /// <summary>
        /// Changing this logger's LogLevel leaves every other logger's filter untouched.
        /// </summary>
        public static ILogger CLogger => cLogger ?? (cLogger = CreateLogger(CLoggerName));

        private static ILogger jLogger;
        private const string JLoggerName = "剧情";
        public static ILogger JLogger => jLogger ?? (jLogger = CreateLogger(JLoggerName));

        private static ILogger cpLogger;
        [BlackLogger]
        private const string CPLoggerName = "角色属性";
        /// <summary>
        /// The first read creates and registers this logger; until then it is absent from the
        /// loggers list.
        /// </summary>
        public static ILogger CPLogger => cpLogger ?? (cpLogger = CreateLogger(CPLoggerName));

        private static ILogger bLogger;
        [BlackLogger]
        private const string BLoggerName = "角色行为";
        public static ILogger BLogger => bLogger ?? (bLogger = CreateLogger(BLoggerName));

        private static ILogger mLogger;
        private const string MLoggerName = "任务";
        /// <summary>
        /// Its messages carry this constant's name as their bracketed prefix.
        /// </summary>
        public static ILogger MLogger => mLogger ?? (mLogger = CreateLogger(MLoggerName));

        private static ILogger oLogger;
        private const string OLoggerName = "组织";
        public static ILogger OLogger => oLogger ?? (oLogger = CreateLogger(OLoggerName));

        private static ILogger mapLogger;
        private const string MapLoggerName = "地图";
        /// <summary>
        /// Reading this property for the first time adds one more entry to the loggers list.
        /// </summary>
        public static ILogger MapLogger => mapLogger ?? (mapLogger = CreateLogger(MapLoggerName));
    }
}
