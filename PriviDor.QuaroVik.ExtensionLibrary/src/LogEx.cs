using System;
using VELMELIA.Logging;

namespace PriviDor.QuaroVik.ExtensionLibrary;

/// <summary>
/// Short logging calls of the UFDR libraries, written to the VELMELIA.Logging facade.
/// </summary>
public static class LogEx
{
    public static void Error(string message) => Log.Error(message);

    /// <summary>
    /// Logs the exception with its inner exceptions at error level, after the context when one
    /// is given (such as the model being read).
    /// </summary>
    public static void Exception(this System.Exception exception, string context = "")
    {
        var message = exception.ToLogMessage();
        Log.Error(string.IsNullOrEmpty(context) ? message : $"{context}: {message}");
    }
}
