/*
 * One step of a fluent client builder: a logger goes in through either overload, and the result is
 * the telemetry step, which leads on to the client-name step for a client of type T.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Logging;
using Serilog;

namespace Relativity.TransferApi.Azure.Interfaces.Clients
{
    /// <summary>
    /// Provides with typed info.
    /// </summary>
    /// <typeparam name="T">Type of client to return.</typeparam>
    public interface ILoggerRequiredParam<out T>
    {
        [Obsolete("Due to depreciation of Relativity.Logging.Extension and migration logs to New Relic, TAPI favors Serilog.ILogger over this interface. Use WithLogger(Serilog.ILogger) instead. This method will be removed in an upcoming release.")]
        ITelemetryRequiredParam<T> WithLogger(Core.Interfaces.Logging.ILogger logger);
        
        
        /// <summary>
        /// Both overloads take reference types, so a call with an argument of no specific type,
        /// such as a bare null, is ambiguous and needs a cast.
        /// </summary>
        ITelemetryRequiredParam<T> WithLogger(Serilog.ILogger logger);
    }
}
