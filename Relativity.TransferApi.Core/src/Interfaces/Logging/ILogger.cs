using System;

namespace Relativity.TransferApi.Core.Interfaces.Logging
{
	/// <summary>
	/// The host application's logger, to which the transfer log events are forwarded (see
	/// TransferLoggerSink): one method per level, with and without an exception, and ForContext
	/// for event properties.
	/// </summary>
	public interface ILogger
	{
		void Verbose(string message, params object[] args);

		void Verbose(Exception exception, string message, params object[] args);

		void Debug(string message, params object[] args);

		void Debug(Exception exception, string message, params object[] args);

		void Info(string message, params object[] args);

		void Info(Exception exception, string message, params object[] args);

		void Warning(string message, params object[] args);

		void Warning(Exception exception, string message, params object[] args);

		void Error(string message, params object[] args);

		void Error(Exception exception, string message, params object[] args);

		void Fatal(string message, params object[] args);

		void Fatal(Exception exception, string message, params object[] args);

		ILogger ForContext(string propertyName, object value);
	}
}
