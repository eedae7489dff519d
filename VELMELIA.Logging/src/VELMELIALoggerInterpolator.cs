using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace VELMELIA.Logging
{
	/// <summary>
	/// Builds an interpolated message for a target only when the target logs the given level.
	/// </summary>
	[InterpolatedStringHandler]
	public struct VELMELIALoggerInterpolator
	{
		private StringBuilder _builder;

		public VELMELIALoggerInterpolator(int literalLength, int formattedCount, ILogTarget target, LogLevel level, out bool shouldAppend)
		{
			shouldAppend = target != null && target.LoggingLevel.IsLevelLoggable(level);
			_builder = shouldAppend ? new StringBuilder(literalLength) : null;
		}

		/// <summary>
		/// False when the level was filtered out and no message was built.
		/// </summary>
		public bool CreatedLogMessage => _builder != null;

		public void AppendLiteral(string value) => _builder?.Append(value);

		public void AppendFormatted<T>(T value) => _builder?.Append(value);

		public void AppendFormatted<T>(T value, string format) => _builder?.Append(value is IFormattable f ? f.ToString(format, null) : value?.ToString());

		public void AppendFormatted<T>(T value, int alignment, string format = null) => _builder?.AppendFormat($"{{0,{alignment}{(format == null ? "" : ":" + format)}}}", value);

		public string ToStringAndClear()
		{
			var message = _builder?.ToString() ?? string.Empty;
			_builder = null;
			return message;
		}
	}

	/// <summary>
	/// Builds an interpolated message for <see cref="Log.Info(VELMELIALoggerInfoInterpolator)"/> only
	/// when the default target logs <see cref="LogLevel.Info"/>.
	/// </summary>
	[InterpolatedStringHandler]
	public struct VELMELIALoggerInfoInterpolator
	{
		private StringBuilder _builder;

		public VELMELIALoggerInfoInterpolator(int literalLength, int formattedCount, out bool shouldAppend)
		{
			shouldAppend = Log.IsInfoEnabled;
			_builder = shouldAppend ? new StringBuilder(literalLength) : null;
		}

		public bool CreatedLogMessage => _builder != null;

		public void AppendLiteral(string value) => _builder?.Append(value);

		public void AppendFormatted<T>(T value) => _builder?.Append(value);

		public void AppendFormatted<T>(T value, string format) => _builder?.Append(value is IFormattable f ? f.ToString(format, null) : value?.ToString());

		public void AppendFormatted<T>(T value, int alignment, string format = null) => _builder?.AppendFormat($"{{0,{alignment}{(format == null ? "" : ":" + format)}}}", value);

		public string ToStringAndClear()
		{
			var message = _builder?.ToString() ?? string.Empty;
			_builder = null;
			return message;
		}
	}
}
