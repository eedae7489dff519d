using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Relativity.Logging;

namespace RelativityLogging.Example
{
	/// <summary>
	/// What a caller of the logging contract brings: an ILog that writes one line per call, the
	/// template filled with its values, followed by the context properties.
	/// </summary>
	public class TextLog : ILog
	{
		private readonly TextWriter _output;
		private readonly LoggerOptions _options;
		private readonly IReadOnlyList<KeyValuePair<string, object>> _properties;
		/// <summary>
		/// Shared by this logger and every ForContext copy of it, so a property pushed on one shows
		/// on the lines of all.
		/// </summary>
		private readonly Stack<KeyValuePair<string, object>> _scope;

		public TextLog(TextWriter output, LoggerOptions options)
			: this(output, options, new List<KeyValuePair<string, object>>(), new Stack<KeyValuePair<string, object>>())
		{
		}

		private TextLog(TextWriter output, LoggerOptions options, IReadOnlyList<KeyValuePair<string, object>> properties, Stack<KeyValuePair<string, object>> scope)
		{
			_output = output;
			_options = options;
			_properties = properties;
			_scope = scope;
		}

		/// <summary>
		/// Write drops calls whose level compares below this; IsEnabled does not follow it.
		/// </summary>
		public LoggingLevel MinimumLevel { get; set; } = LoggingLevel.Debug;

		public bool IsEnabled => true;

		public string Application => _options.Application;

		public string SubSystem => _options.SubSystem;

		public string System => _options.System;

		public void LogVerbose(string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Verbose, null, messageTemplate, propertyValues);
		public void LogVerbose(Exception exception, string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Verbose, exception, messageTemplate, propertyValues);
		public void LogDebug(string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Debug, null, messageTemplate, propertyValues);
		public void LogDebug(Exception exception, string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Debug, exception, messageTemplate, propertyValues);
		public void LogInformation(string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Information, null, messageTemplate, propertyValues);
		public void LogInformation(Exception exception, string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Information, exception, messageTemplate, propertyValues);
		public void LogWarning(string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Warning, null, messageTemplate, propertyValues);
		public void LogWarning(Exception exception, string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Warning, exception, messageTemplate, propertyValues);
		public void LogError(string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Error, null, messageTemplate, propertyValues);
		public void LogError(Exception exception, string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Error, exception, messageTemplate, propertyValues);
		public void LogFatal(string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Fatal, null, messageTemplate, propertyValues);
		public void LogFatal(Exception exception, string messageTemplate, params object[] propertyValues) => Write(LoggingLevel.Fatal, exception, messageTemplate, propertyValues);

		public ILog ForContext<T>() => ForContext(typeof(T));

		public ILog ForContext(Type forContext) => ForContext("SourceContext", forContext.Name, false);

		public ILog ForContext(string propertyName, object value, bool destructureObjects)
		{
			// A property of the same name is replaced and moved to the end, so calling ForContext
			// twice with SourceContext keeps only the latest value.
			var properties = _properties.Where(p => p.Key != propertyName).ToList();
			properties.Add(new KeyValuePair<string, object>(propertyName, value));
			// MinimumLevel is copied as it is now; later changes to either logger do not reach the
			// other.
			return new TextLog(_output, _options, properties, _scope) { MinimumLevel = MinimumLevel };
		}

		public IDisposable LogContextPushProperty(string propertyName, object obj)
		{
			// Dispose pops whatever is on top, so scopes must be disposed in the reverse order of
			// pushing.
			_scope.Push(new KeyValuePair<string, object>(propertyName, obj));
			return new Pop(_scope);
		}

		private void Write(LoggingLevel level, Exception exception, string template, object[] values)
		{
			if (level < MinimumLevel)
			{
				return;
			}

			int next = 0;
			// Placeholders are filled by position, not by name, and {@Name} counts too: "Processed
			// {Count} documents in {Folder}" with 3 and "inbox" gives "Processed 3 documents in
			// inbox". Placeholders beyond the values stay as written, and extra values are
			// ignored.
			var message = Regex.Replace(template, @"\{@?(\w+)\}", m => next < values.Length ? Convert.ToString(values[next++]) : m.Value);
			// A Stack enumerates top first; Reverse puts scopes in push order, after the
			// ForContext properties.
			var context = _properties.Concat(_scope.Reverse()).Select(p => p.Key + "=" + p.Value);
			var line = $"[{level}] {message}";
			if (exception != null)
			{
				line += " (" + exception.GetType().Name + ": " + exception.Message + ")";
			}

			// For example "[Information] Processed 3 documents in inbox | SourceContext=Program".
			_output.WriteLine(line + " | " + string.Join(" ", context));
		}

		private sealed class Pop : IDisposable
		{
			private readonly Stack<KeyValuePair<string, object>> _scope;
			/// <summary>
			/// Makes a second Dispose a no-op, so one scope is never popped twice.
			/// </summary>
			private bool _done;

			public Pop(Stack<KeyValuePair<string, object>> scope)
			{
				_scope = scope;
			}

			public void Dispose()
			{
				if (!_done)
				{
					_done = true;
					_scope.Pop();
				}
			}
		}
	}
}
