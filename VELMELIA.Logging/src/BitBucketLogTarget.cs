using System;

namespace VELMELIA.Logging
{
	/// <summary>
	/// A target that discards every message.
	/// </summary>
	public sealed class BitBucketLogTarget : ILogTarget
	{
		public string LogTargetName => nameof(BitBucketLogTarget);

		/// <summary>
		/// The level is kept only to meet the interface; nothing is ever written.
		/// </summary>
		public LogLevel LoggingLevel { get; set; } = LogLevel.Info;

		public void Log(LogLevel level, string message) { }

		public void Log(LogLevel level, VELMELIALoggerInterpolator message) { }

		public void Log(LogLevel level, Func<string> messageProvider) { }

		public void Log(LogLevel level, string format, params object[] args) { }
	}
}
