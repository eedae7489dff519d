using System;
using System.Runtime.CompilerServices;

namespace VELMELIA.Logging
{
	/// <summary>
	/// A destination for log messages. <see cref="Log"/> hands every message to its assigned targets.
	/// </summary>
	public interface ILogTarget
	{
		string LogTargetName { get; }

		LogLevel LoggingLevel { get; set; }

		void Log(LogLevel level, string message);

		void Log(LogLevel level, [InterpolatedStringHandlerArgument("", "level")] VELMELIALoggerInterpolator message);

		void Log(LogLevel level, Func<string> messageProvider);

		void Log(LogLevel level, string format, params object[] args);
	}
}
