using System;

namespace Relativity.Logging
{
	/// <summary>
	/// Generic interface for structured logging.
	/// </summary>
	/// <remarks> This interface will never have dependencies on any implementing libraries.</remarks>
	public interface ILog
	{
		/// <summary>
		/// Write call in Verbose level
		/// </summary>
		/// <param name="messageTemplate">The message or format to be recorded to the log</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogVerbose(string messageTemplate, params object[] propertyValues);

		/// <summary>
		/// Write call in Verbose level
		/// </summary>
		/// <param name="exception">The exception to be logged as part of the log.</param>
		/// <param name="messageTemplate">The message or format to be recorded to the log</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogVerbose(Exception exception, string messageTemplate, params object[] propertyValues);

        /// <summary>
        /// Write call in Debug level
        /// </summary>
        /// <param name="messageTemplate">The message or format to be recorded to the log</param>
        /// <param name="propertyValues">Optional objects supplying format arguments.</param>
        void LogDebug(string messageTemplate, params object[] propertyValues);

		/// <summary>
		/// Write call in Debug level
		/// </summary>
		/// <param name="exception">The exception to be logged as part of the log.</param>
		/// <param name="messageTemplate">The message or format to be recorded to the log</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogDebug(Exception exception, string messageTemplate, params object[] propertyValues);

        #region Application Specific Level Information
        /// <summary>
        /// Log application specific information.
        /// </summary>
        /// <param name="messageTemplate">The message or format to be recorded to the log.</param>
        /// <param name="propertyValues">Optional objects supplying format arguments.</param>
        void LogInformation(string messageTemplate, params object[] propertyValues);

		/// <summary>
		/// Log application specific information.
		/// </summary>
		/// <param name="exception">The exception to be logged as part of the log.</param>
		/// <param name="messageTemplate">The message or format to be recorded to the log</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogInformation(Exception exception, string messageTemplate, params object[] propertyValues);
		#endregion

		#region Application Specific Level Warning
		/// <summary>
		/// Log application specific warning.
		/// </summary>
		/// <param name="messageTemplate">The message or format to be recorded to the log.</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogWarning(string messageTemplate, params object[] propertyValues);

		/// <summary>
		/// Log application specific warning.
		/// </summary>
		/// <param name="exception">The exception to be logged as part of the log.</param>
		/// <param name="messageTemplate">The message or format to be recorded to the log</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogWarning(Exception exception, string messageTemplate, params object[] propertyValues);
		#endregion

		#region Application Specific Level Error
		/// <summary>
		/// Log application specific error.
		/// </summary>
		/// <param name="messageTemplate">The message or format to be recorded to the log.</param>
        /// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogError(string messageTemplate, params object[] propertyValues);

		/// <summary>
		/// Log application specific error.
		/// </summary>
		/// <param name="exception">The exception to be logged as part of the log.</param>
		/// <param name="messageTemplate">The message or format to be recorded to the log.</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogError(Exception exception, string messageTemplate, params object[] propertyValues);
		#endregion

		#region Application Specific Level Fatal
		/// <summary>
		/// Log application fatal error.
		/// </summary>
		/// <param name="messageTemplate">The message or format to be recorded to the log.</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogFatal(string messageTemplate, params object[] propertyValues);

		/// <summary>
		/// Log application fatal error.
		/// </summary>
		/// <param name="exception">The exception to be logged as part of the log.</param>
		/// <param name="messageTemplate">The message or format to be recorded to the log.</param>
		/// <param name="propertyValues">Optional objects supplying format arguments.</param>
		void LogFatal(Exception exception, string messageTemplate, params object[] propertyValues);
        #endregion

        #region Extensions
        /// <summary>
        /// Returns a logger that will add contextual information in the forContext parameter.
        /// </summary>
        /// <typeparam name="T">The class that will be identified in the generated log</typeparam>
        /// <returns>A <see cref="ILog"/> object instance configured with a context label containing the provided <typeparamref name="T"/> class type.</returns>
        ILog ForContext<T>();

		/// <summary>
		/// Returns a logger that will add contextual information in the forContext parameter.
		/// </summary>
        /// <param name="forContext">Defines type of class in context</param>
        /// <returns>A <see cref="ILog"/> object instance configured with a context label containing the provided <paramref name="forContext"/> class type.</returns>
        ILog ForContext(Type forContext);

		/// <summary>
		/// Returns a logger that will add contextual information in the propertyName and value parameters.
		/// </summary>
		/// <returns>A <see cref="ILog"/> object instance configured with a context label containing the provided context label and log message.</returns>
        ILog ForContext(string propertyName, object value, bool destructureObjects = false);

		/// <summary>
		/// Returns an IDisposable rather than a new logger, so the property is tied to a scope
		/// instead of to a logger instance. Dispose the returned handle, usually with a using
		/// block, when that scope ends. Unlike the ForContext overloads, this takes no
		/// destructureObjects flag, so how obj is captured is up to the implementation.
		/// </summary>
		IDisposable LogContextPushProperty(string propertyName, object obj);
        #endregion

        /// <summary>
        /// This getter exposes the IsEnabled status of the logger object.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// This getter exposes the name of the current Application for the logger object.
        /// </summary>
        /// <returns>Application name</returns>
        string Application { get; }

        /// <summary>
        /// This getter exposes the name of the current SubSystem for the logger object.
        /// </summary>
        /// <returns>SubSystem name</returns>
        string SubSystem { get; }

        /// <summary>
        /// This getter exposes the name of the current System for the logger object.
        /// </summary>
        /// <returns>System name</returns>
        string System { get; }
    }
}
