/*
 * Bridges Serilog into the library's own ILogger interface. Each event is sent to the method
 * matching its level, together with the rendered message, the property values as arguments, and a
 * logger that carries every property as context. Events with an exception go through the
 * exception-taking overload at the same level. A lock ensures that concurrent events reach the
 * wrapped logger one at a time.
 */
using System;
using System.Linq;
using Relativity.TransferApi.Core.Interfaces.Logging;
using Serilog.Core;
using Serilog.Events;

namespace Relativity.TransferApi.Core.Logging.Transfer
{
	internal class TransferLoggerSink : ILogEventSink
	{
		private readonly ILogger _logger;
		private readonly object _syncRoot = new object();

		public TransferLoggerSink(ILogger logger)
		{
			_logger = logger;
		}

		public void Emit(LogEvent logEvent)
		{
			// Serializes Emit, because several threads can log through one sink and the wrapped
			// logger then receives calls one after another.
			lock (_syncRoot)
			{
				switch (logEvent.Level)
				{
					case LogEventLevel.Error:
						Log(logEvent, (logger, message, args) => logger.Error(message, args), (logger, ex, message, args) => logger.Error(ex, message, args));
						break;
					case LogEventLevel.Fatal:
						Log(logEvent, (logger, message, args) => logger.Fatal(message, args), (logger, ex, message, args) => logger.Fatal(ex, message, args));
						break;
					case LogEventLevel.Debug:
						Log(logEvent, (logger, message, args) => logger.Debug(message, args), (logger, ex, message, args) => logger.Debug(ex, message, args));
						break;
					case LogEventLevel.Verbose:
						Log(logEvent, (logger, message, args) => logger.Verbose(message, args), (logger, ex, message, args) => logger.Verbose(ex, message, args));
						break;
					case LogEventLevel.Information:
						// Serilog's Information level maps to Info on the wrapped logger.
						Log(logEvent, (logger, message, args) => logger.Info(message, args), (logger, ex, message, args) => logger.Info(ex, message, args));
						break;
					case LogEventLevel.Warning:
						Log(logEvent, (logger, message, args) => logger.Warning(message, args), (logger, ex, message, args) => logger.Warning(ex, message, args));
						break;
					// Reached only for a level outside the six named cases. Here the raw template
					// text is passed instead of the rendered message, and no context is attached.
					default:
						_logger.Warning("Unexpected logging level, writing to default logger as Warning");
						_logger.Info(logEvent.MessageTemplate.Text, ExtractArgs(logEvent));
						break;
				}
			}
		}

		private void Log(LogEvent logEvent, Action<ILogger, string, object[]> logAction, Action<ILogger, Exception, string, object[]> logActionWithException)
		{
			object[] args = ExtractArgs(logEvent);
			ILogger logger = LoggerWithContext(logEvent);
			// Rendering substitutes property values into the template; for example, "Copied
			// {Count}" with Count 3 becomes "Copied 3". The same values are also passed as args,
			// in dictionary order.
			string message = logEvent.MessageTemplate.Render(logEvent.Properties);

			if (logEvent.Exception != null)
			{
				logActionWithException(logger, logEvent.Exception, message, args);
				return;
			}

			logAction(logger, message, args);
		}

		/// <summary>
		/// Folds the properties onto the base logger one at a time, so properties A and B yield
		/// _logger.ForContext(A).ForContext(B).
		/// </summary>
		private ILogger LoggerWithContext(LogEvent logEvent) => logEvent.Properties.Aggregate(_logger, (current, property) => current.ForContext(property.Key, property.Value));

		private static object[] ExtractArgs(LogEvent logEvent) => logEvent.Properties.Select(x => x.Value).ToArray();
	}
}
