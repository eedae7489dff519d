/*
 * Adds logging helpers to Serilog's ILogger. One attaches a property whose value is replaced by a
 * mask, and three write uniform Information or Error messages tagged [START], [RESULT] or
 * [EXCEPTION] around a named operation.
 */
using System;
using Serilog;
namespace CallaRo.Core.Logging
{
    internal static class LoggerExtensions
    {
        /// <summary>
        /// Adds a property to the logger whose value is masked
        /// </summary>
        public static ILogger WithSensitiveData(this ILogger logger, string propertyName, string propertyValue)
        {
            const string valueToApply = "***";

            // The final false stores the mask as a plain scalar value instead of destructuring it.
            return logger.ForContext(propertyName, valueToApply, false);
        }

        public static void StartOperation(this ILogger logger, Operation operationName, string additionalMessage = null)
        {
            // When additionalMessage is null the interpolation inserts nothing, so the message
            // ends with "has started. " and a trailing space.
            logger.Information($"[START] {operationName:f} operation has started. {additionalMessage}");
        }

        public static void EndOperation(this ILogger logger, Operation operationName, string additionalMessage = null)
        {
            logger.Information($"[RESULT] {operationName:f} operation has finished. {additionalMessage}");
        }

        public static void ErrorOperation(this ILogger logger, Exception ex, Operation operationName, string additionalMessage = null)
        {
            logger.Error(ex, $"[EXCEPTION] {operationName:f} operation has failed. {additionalMessage}");
        }
    }
}
