/*
 * Serilog helpers that mask sensitive properties and write uniform start, result and failure
 * messages for a named Operation.
 */
using Serilog;
using Relativity.TransferApi.Core.Logging;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class LoggerExtensions
	{
		public static ILogger WithSensitiveData(this ILogger logger, string propertyName, string propertyValue)
		{
			// The value argument is ignored: the property is attached with the fixed mask, so the
			// real value never reaches the log through this method.
			return logger.ForContext(propertyName, "***");
		}

		public static ILogger WithSensitiveData(this ILogger logger, LoggerProperty property, string propertyValue)
		{
			return logger.ForContext(property.ToString(), "***");
		}

		public static void StartOperation(this ILogger logger, Operation operationName, string additionalMessage = null)
		{
			// The f specifier prints the enum's name, and a null additionalMessage becomes empty
			// text, leaving a trailing space.
			logger.Information($"[START] {operationName:f} operation has started. {additionalMessage}");
		}

		public static void EndOperation(this ILogger logger, Operation operationName, string additionalMessage = null)
		{
			logger.Information($"[RESULT] {operationName:f} operation has finished. {additionalMessage}");
		}

		public static void ErrorOperation(this ILogger logger, System.Exception ex, Operation operationName, string additionalMessage = null)
		{
			logger.Error(ex, $"[EXCEPTION] {operationName:f} operation has failed. {additionalMessage}");
		}
	}
}
