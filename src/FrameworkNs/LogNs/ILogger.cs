/*
 * Declares logging at four levels (log, warning, error and assert), each in a plain form and a
 * formatting form, plus exceptions; every message can name a Unity object as its context.
 */
using System;

namespace FrameworkNs.LogNs
{
    /// <summary>
    /// A named log channel; the Formart methods format their parameters into the message.
    /// </summary>
    public interface ILogger
    {
        void Log(string message, UnityEngine.Object context = null);

        void LogWarning(string message, UnityEngine.Object context = null);

        void LogError(string message, UnityEngine.Object context = null);

        void LogAssert(string message, UnityEngine.Object context = null);

        void LogFormart(string formart, params object[] parameter);

        void LogWarningFormart(string formart, params object[] parameter);

        void LogErrorFormart(string formart, params object[] parameter);

        void LogAssertFormart(string formart, params object[] parameter);

        /// <summary>
        /// The context comes first in these overloads because a params array must be the last
        /// parameter, so context cannot follow it as an optional argument.
        /// </summary>
        void LogFormart(UnityEngine.Object context, string formart, params object[] parameter);

        void LogWarningFormart(UnityEngine.Object context, string formart, params object[] parameter);

        void LogErrorFormart(UnityEngine.Object context, string formart, params object[] parameter);

        void LogAssertFormart(UnityEngine.Object context, string formart, params object[] parameter);

        void LogException(Exception e, UnityEngine.Object context = null);
    }
}
