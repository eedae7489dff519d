using System;
using System.Collections.Generic;
using System.IO;
using VELMELIA.Logging;
using Xunit;

namespace VELMELIA.Logging.Tests
{
	public class LogTests
	{
		/// <summary>
		/// The string overload filters by level; the interpolator overload trusts
		/// CreatedLogMessage, so the level is already checked when the message is built.
		/// </summary>
		private sealed class ListTarget : ILogTarget
		{
			public readonly List<string> Lines = new List<string>();
			public string LogTargetName => "list";
			public LogLevel LoggingLevel { get; set; }
			public void Log(LogLevel level, string message) { if (LoggingLevel.IsLevelLoggable(level)) Lines.Add($"{level}:{message}"); }
			public void Log(LogLevel level, VELMELIALoggerInterpolator message) { if (message.CreatedLogMessage) Lines.Add($"{level}:{message.ToStringAndClear()}"); }
			public void Log(LogLevel level, Func<string> messageProvider) => Log(level, messageProvider());
			public void Log(LogLevel level, string format, params object[] args) => Log(level, string.Format(format, args));
		}

		[Fact]
		public void FacadeFiltersByLevelAndBuildsInterpolatedMessagesOnlyWhenEnabled()
		{
			var target = new ListTarget { LoggingLevel = LogLevel.Warn };
			// Log.Logger.Default is global; it is restored in finally so later tests see the
			// original.
			var previous = Log.Logger.Default;
			Log.Logger.Default = target;
			try
			{
				int built = 0;
				string Count() { built++; return "x"; }

				// At Warn, Count() must not run, so built stays 0.
				Log.Info($"skipped {Count()}");
				Log.Debug("skipped");
				Log.Warning("kept {0}", 1);
				// The line holds the exception type, message and inner exception.
				Log.Error(new InvalidOperationException("boom", new ArgumentException("inner")));
				// Critical is written at level Fatal.
				Log.Critical("fatal");
				Assert.Equal(0, built);

				target.LoggingLevel = LogLevel.Info;
				// Alignment 3 pads "x" to "  x".
				Log.Info($"built {Count(),3}");
				Log.InfoIf(false, "never");

				Assert.Equal(1, built);
				Assert.Equal("Warn:kept 1", target.Lines[0]);
				Assert.StartsWith("Error:System.InvalidOperationException: boom", target.Lines[1]);
				Assert.Contains("Inner exception: System.ArgumentException: inner", target.Lines[1]);
				Assert.Equal(new[] { "Fatal:fatal", "Info:built   x" }, target.Lines.GetRange(2, 2));
				Assert.Equal(4, target.Lines.Count);
			}
			finally
			{
				Log.Logger.Default = previous;
			}
		}

		[Fact]
		public void LevelNamesConvertAndUnknownNamesFallBack()
		{
			Assert.Equal(LogLevel.Debug, "debug".ConvertToLogLevel());
			// Unknown names, and numeric text such as "42", return the fallback given.
			Assert.Equal(LogLevel.Warn, Log.ConvertToLogLevel("nonsense", LogLevel.Warn));
			Assert.Equal(LogLevel.Info, Log.ConvertToLogLevel("42", LogLevel.Info));
			Assert.True(LogLevel.Verbose.IsLevelLoggable(LogLevel.Trace));
			Assert.False(LogLevel.Error.IsLevelLoggable(LogLevel.Warn));
		}

		[Fact]
		public void NLogTargetWritesMessagesAtItsLevelToTheConfiguredFile()
		{
			var dir = Path.Combine(Path.GetTempPath(), "nlogtest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var logFile = Path.Combine(dir, "out.log");
			var config = Path.Combine(dir, "NLog.config");
			File.WriteAllText(config, $@"<nlog xmlns=""http://www.nlog-project.org/schemas/NLog.xsd"">
  <targets><target name=""f"" type=""File"" fileName=""{logFile}"" layout=""${{level}}|${{message}}"" /></targets>
  <rules><logger name=""*"" minlevel=""Trace"" writeTo=""f"" /></rules>
</nlog>");

			var target = new NLogLogTarget(config) { LoggingLevel = LogLevel.Info };
			target.Log(LogLevel.Debug, "hidden");
			target.Log(LogLevel.Info, "shown");
			target.Log(LogLevel.Error, $"value {42}");
			target.Log(LogLevel.Warn, () => "lazy");
			// Shutdown flushes and closes the file target before the file is read.
			NLog.LogManager.Shutdown();

			// The Debug message is dropped at level Info.
			Assert.Equal(new[] { "Info|shown", "Error|value 42", "Warn|lazy" }, File.ReadAllLines(logFile));
		}
	}
}
