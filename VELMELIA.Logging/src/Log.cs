using System;

namespace VELMELIA.Logging
{
	/// <summary>
	/// The logging facade: every message goes to <see cref="VELMELIALogger.Default"/>, which drops
	/// what is below its <see cref="ILogTarget.LoggingLevel"/>.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// The default target and the targets registered by name.
		/// </summary>
		public static VELMELIALogger Logger { get; } = new VELMELIALogger();

		public static LogTargetFactory LogTargetFactory { get; } = new LogTargetFactory();

		/// <summary>
		/// When set, code that would assign its own default target leaves the current one in place.
		/// </summary>
		public static bool DefaultLogTargetAssignmentBlocked { get; set; }

		public static bool IsInfoEnabled => Logger.Default.LoggingLevel.IsLevelLoggable(LogLevel.Info);

		public static LogLevel ConvertToLogLevel(string value, LogLevel defaultLevel) => value.ConvertToLogLevel(defaultLevel);

		public static void Critical(string message) => Write(LogLevel.Fatal, message);

		public static void Error(string message) => Write(LogLevel.Error, message);

		public static void Error(string format, params object[] args) => Logger.Default.Log(LogLevel.Error, format, args);

		public static void Error(Exception exception) => Write(LogLevel.Error, exception.ToLogMessage());

		public static void Warning(string message) => Write(LogLevel.Warn, message);

		public static void Warning(string format, params object[] args) => Logger.Default.Log(LogLevel.Warn, format, args);

		public static void Warning(Exception exception) => Write(LogLevel.Warn, exception.ToLogMessage());

		public static void Info(string message) => Write(LogLevel.Info, message);

		public static void Info(string format, params object[] args) => Logger.Default.Log(LogLevel.Info, format, args);

		/// <summary>
		/// The message was only built when <see cref="IsInfoEnabled"/> was true.
		/// </summary>
		public static void Info(VELMELIALoggerInfoInterpolator message)
		{
			if (message.CreatedLogMessage)
				Write(LogLevel.Info, message.ToStringAndClear());
		}

		public static void InfoIf(bool condition, string message)
		{
			if (condition)
				Info(message);
		}

		public static void Debug(string message) => Write(LogLevel.Debug, message);

		public static void Debug(string format, params object[] args) => Logger.Default.Log(LogLevel.Debug, format, args);

		/// <summary>
		/// The provider runs only when the default target logs <see cref="LogLevel.Debug"/>.
		/// </summary>
		public static void Debug(Func<string> messageProvider) => Logger.Default.Log(LogLevel.Debug, messageProvider);

		public static void Debug(Action<FormatMessageHandler> formatMessageCallback) => Debug(formatMessageCallback, true);

		/// <summary>
		/// The callback builds its message through the handler it is given, and runs only when
		/// <paramref name="condition"/> holds and the default target logs <see cref="LogLevel.Debug"/>.
		/// </summary>
		public static void Debug(Action<FormatMessageHandler> formatMessageCallback, bool condition)
		{
			if (condition && Logger.Default.LoggingLevel.IsLevelLoggable(LogLevel.Debug))
				formatMessageCallback((format, args) =>
				{
					var message = string.Format(format, args);
					Write(LogLevel.Debug, message);
					return message;
				});
		}

		public static void Trace(string message) => Write(LogLevel.Trace, message);

		public static void Trace(string format, params object[] args) => Logger.Default.Log(LogLevel.Trace, format, args);

		private static void Write(LogLevel level, string message) => Logger.Default.Log(level, message);
	}
}
