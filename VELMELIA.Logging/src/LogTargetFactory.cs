using System;
using System.Linq;

namespace VELMELIA.Logging
{
	public sealed class LogTargetFactory
	{
		/// <summary>
		/// A target writing to the attached debugger's output.
		/// </summary>
		public ILogTarget CreateDebugWriterLogTarget() => new DebugWriterLogTarget();

		/// <summary>
		/// A target handing each message to all of <paramref name="targets"/>.
		/// </summary>
		public ILogTarget CreateCompositeLogTarget(params ILogTarget[] targets) => new CompositeLogTarget(targets);

		private sealed class DebugWriterLogTarget : ILogTarget
		{
			public string LogTargetName => nameof(DebugWriterLogTarget);

			/// <summary>
			/// Starts at Info, so Debug, Trace and Verbose messages are dropped until the level is
			/// changed.
			/// </summary>
			public LogLevel LoggingLevel { get; set; } = LogLevel.Info;

			public void Log(LogLevel level, string message)
			{
				if (LoggingLevel.IsLevelLoggable(level))
					System.Diagnostics.Debug.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}");
			}

			public void Log(LogLevel level, VELMELIALoggerInterpolator message)
			{
				if (message.CreatedLogMessage)
					Log(level, message.ToStringAndClear());
			}

			public void Log(LogLevel level, Func<string> messageProvider)
			{
				if (LoggingLevel.IsLevelLoggable(level))
					Log(level, messageProvider());
			}

			public void Log(LogLevel level, string format, params object[] args)
			{
				if (LoggingLevel.IsLevelLoggable(level))
					Log(level, string.Format(format, args));
			}
		}

		private sealed class CompositeLogTarget : ILogTarget
		{
			private readonly ILogTarget[] _targets;

			/// <summary>
			/// Null targets are dropped into a new array, so the loops below need no null check.
			/// </summary>
			public CompositeLogTarget(ILogTarget[] targets) => _targets = targets.Where(t => t != null).ToArray();

			public string LogTargetName => string.Join("+", _targets.Select(t => t.LogTargetName));

			/// <summary>
			/// The most detailed level of the targets; setting it sets every target.
			/// </summary>
			public LogLevel LoggingLevel
			{
				// The enum's highest value is its most detailed level, so a level counts as
				// loggable when any target logs it; with no targets the level is Info.
				get => _targets.Length == 0 ? LogLevel.Info : _targets.Max(t => t.LoggingLevel);
				set { foreach (var target in _targets) target.LoggingLevel = value; }
			}

			public void Log(LogLevel level, string message)
			{
				// Each target applies its own level filter.
				foreach (var target in _targets) target.Log(level, message);
			}

			public void Log(LogLevel level, VELMELIALoggerInterpolator message)
			{
				// The text was built against the composite's level, and each target still filters
				// it by its own.
				if (message.CreatedLogMessage)
					Log(level, message.ToStringAndClear());
			}

			public void Log(LogLevel level, Func<string> messageProvider)
			{
				if (LoggingLevel.IsLevelLoggable(level))
					Log(level, messageProvider());
			}

			public void Log(LogLevel level, string format, params object[] args)
			{
				foreach (var target in _targets) target.Log(level, format, args);
			}
		}
	}
}
