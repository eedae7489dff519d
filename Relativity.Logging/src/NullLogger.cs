using System;

namespace Relativity.Logging
{
	/// <summary>
	/// Logger that writes nothing: the default of Log.Logger until a caller sets a real one.
	/// ForContext returns the same instance and LogContextPushProperty an empty handle.
	/// </summary>
	public class NullLogger : ILog
	{
		public void LogVerbose(string messageTemplate, params object[] propertyValues) { }

		public void LogVerbose(Exception exception, string messageTemplate, params object[] propertyValues) { }

		public void LogDebug(string messageTemplate, params object[] propertyValues) { }

		public void LogDebug(Exception exception, string messageTemplate, params object[] propertyValues) { }

		public void LogInformation(string messageTemplate, params object[] propertyValues) { }

		public void LogInformation(Exception exception, string messageTemplate, params object[] propertyValues) { }

		public void LogWarning(string messageTemplate, params object[] propertyValues) { }

		public void LogWarning(Exception exception, string messageTemplate, params object[] propertyValues) { }

		public void LogError(string messageTemplate, params object[] propertyValues) { }

		public void LogError(Exception exception, string messageTemplate, params object[] propertyValues) { }

		public void LogFatal(string messageTemplate, params object[] propertyValues) { }

		public void LogFatal(Exception exception, string messageTemplate, params object[] propertyValues) { }

		/// <summary>
		/// Holds no state, so one instance serves every context.
		/// </summary>
		public ILog ForContext<T>()
		{
			return this;
		}

		public ILog ForContext(Type forContext)
		{
			return this;
		}

		/// <summary>
		/// No default here. Calls through ILog get the interface's default of false.
		/// </summary>
		public ILog ForContext(string propertyName, object value, bool destructureObjects)
		{
			return this;
		}

		public IDisposable LogContextPushProperty(string propertyName, object obj)
		{
			// Disposing the handle does nothing, so callers' using blocks still work.
			return new EmptyScope();
		}

		/// <summary>
		/// Callers that check IsEnabled before logging skip that work.
		/// </summary>
		public bool IsEnabled => false;

		/// <summary>
		/// Empty rather than null, so callers can use the names without null checks.
		/// </summary>
		public string Application => string.Empty;

		public string SubSystem => string.Empty;

		public string System => string.Empty;

		private sealed class EmptyScope : IDisposable
		{
			public void Dispose() { }
		}
	}
}
