using System;
using System.Text;

namespace VELMELIA.Logging
{
	public static class LoggingExtensions
	{
		/// <summary>
		/// True when a target set to <paramref name="loggingLevel"/> logs a message of <paramref name="level"/>.
		/// </summary>
		public static bool IsLevelLoggable(this LogLevel loggingLevel, LogLevel level) => level <= loggingLevel;

		/// <summary>
		/// Reads a level name such as "info" or "Debug"; anything else gives <paramref name="defaultLevel"/>.
		/// </summary>
		public static LogLevel ConvertToLogLevel(this string value, LogLevel defaultLevel = LogLevel.Info)
		{
			return Enum.TryParse(value?.Trim(), true, out LogLevel level) && Enum.IsDefined(typeof(LogLevel), level) ? level : defaultLevel;
		}

		/// <summary>
		/// The exception's type, message and stack trace, followed by at most
		/// <paramref name="maxInnerExceptions"/> inner exceptions.
		/// </summary>
		public static string ToLogMessage(this Exception exception, int maxInnerExceptions = 10)
		{
			if (exception == null)
				return string.Empty;

			var builder = new StringBuilder();
			for (int depth = 0; exception != null && depth <= maxInnerExceptions; depth++, exception = exception.InnerException)
			{
				if (depth > 0)
					builder.AppendLine().Append("Inner exception: ");
				builder.Append(exception.GetType().FullName).Append(": ").Append(exception.Message);
				if (exception.StackTrace != null)
					builder.AppendLine().Append(exception.StackTrace);
			}
			return builder.ToString();
		}
	}
}
