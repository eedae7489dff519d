/*
 * Forwards messages to VELMELIA.Logging.Log at five levels, prefixing each with the current
 * domain's friendly name and the calling member. This lets output from the host domain and plugin
 * domains be told apart.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace VELMELIA.Solder
{
    internal static class Log
    {
        /// <summary>
        /// CallerMemberName fills in caller when it is omitted; the callers in this library pass
        /// nameof explicitly.
        /// </summary>
        [DebuggerStepThrough]
        internal static void Debug(string message, [CallerMemberName] string caller = null)
        {
            Logging.Log.Debug(FormatMessage(message, caller));
        }

        [DebuggerStepThrough]
        internal static void Error(string message, [CallerMemberName] string caller = null)
        {
            Logging.Log.Error(FormatMessage(message, caller));
        }

        [DebuggerStepThrough]
        internal static void Info(string message, [CallerMemberName] string caller = null)
        {
            Logging.Log.Info(FormatMessage(message, caller));
        }

        [DebuggerStepThrough]
        internal static string ToLogMessage(this Exception exception) => Logging.LoggingExtensions.ToLogMessage(exception, 10);

        [DebuggerStepThrough]
        internal static void Trace(string message, [CallerMemberName] string caller = null)
        {
            Logging.Log.Trace(FormatMessage(message, caller));
        }

        [DebuggerStepThrough]
        internal static void Warning(string message, [CallerMemberName] string caller = null)
        {
            Logging.Log.Warning(FormatMessage(message, caller));
        }

        /// <summary>
        /// For example, message 'x' from LoadAssembly in domain 'Plugin_A_g' becomes '[AppDomain:
        /// Plugin_A_g|LoadAssembly]: x'.
        /// </summary>
        [DebuggerStepThrough]
        private static string FormatMessage(string message, string caller) => $"[AppDomain: {AppDomain.CurrentDomain.FriendlyName}|{caller}]: {message}";
    }
}
