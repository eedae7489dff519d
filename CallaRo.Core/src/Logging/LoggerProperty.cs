/*
 * Supplies property-name keys for structured logging, each equal to its own property name. Every
 * initializer calls Register() without an argument, so CallerMemberName passes the name of the
 * property being initialized. For example, CorrelationId yields the string "CorrelationId". All
 * values are fixed once during static initialization, so renaming a property also renames the key
 * that appears in every log event.
 */
using System.Runtime.CompilerServices;

namespace CallaRo.Core.Logging
{
	internal static class LoggerProperty
	{
		/// <summary>
		/// Passing an explicit argument would override the caller's name and break the
		/// name-equals-key rule.
		/// </summary>
		private static string Register([CallerMemberName] string callerName = "")
		{
			return callerName;
		}

		public static string Component { get; } = Register();

		/// <summary>
		/// Inside this class the simple name System binds to this property before the namespace, so
		/// any System-qualified reference added here would fail to resolve.
		/// </summary>
		public static string System { get; } = Register();

		public static string CorrelationId { get; } = Register();

		public static string RunId { get; } = Register();

		/// <summary>
		/// The Results* and PayloadTransferResult* keys stay distinct because each key is the full
		/// property name, not a shared suffix.
		/// </summary>
		public static string ResultsTotalBytesTransferred { get; } = Register();

		public static string ResultsTotalFilesTransferred { get; } = Register();

		public static string ResultsTotalFilesFailed { get; } = Register();

		public static string ResultsTotalFilesSkipped { get; } = Register();

		public static string ResultsTotalEmptyDirectoriesTransferred { get; } = Register();

		public static string ResultsTotalEmptyDirectoriesSkipped { get; } = Register();

		public static string ResultsTotalEmptyDirectoriesFailed { get; } = Register();

		public static string ResultsState { get; } = Register();

		public static string ResultsStatusCode { get; } = Register();

		/// <summary>
		/// Inside this class, Path also refers to this property rather than to System.IO.Path.
		/// </summary>
		public static string Path { get; } = Register();

		public static string Source { get; } = Register();

		public static string Destination { get; } = Register();

		public static string Version { get; } = Register();

		public static string HttpStatusCode { get; } = Register();

		public static string HttpResponseContent { get; } = Register();

		public static string HttpReasonPhrase { get; } = Register();

		public static string StepName { get; } = Register();

		public static string StepStart { get; } = Register();

		public static string StepEnd { get; } = Register();

		public static string StepElapsed { get; } = Register();

		public static string TransferJobStart { get; } = Register();

		public static string TransferJobEnd { get; } = Register();

		public static string TransferJobElapsed { get; } = Register();

		public static string RetryAttempt { get; } = Register();

		public static string RetryCount { get; } = Register();

		public static string RequestedFilesharePath { get; } = Register();

		public static string RequestedStoragePath { get; } = Register();

		public static string Status { get; } = Register();

		public static string FailedErrorMessage { get; } = Register();

		public static string SkippedErrorMessage { get; } = Register();

		public static string Size { get; } = Register();

		public static string PayloadStoragePath { get; } = Register();

		public static string PayloadTransferResultStatus { get; } = Register();

		public static string PayloadTransferResultElapsed { get; } = Register();

		public static string PayloadTransferResultTotalBytes { get; } = Register();

		public static string PayloadTransferResultTotalFilesTransferred { get; } = Register();

		public static string PayloadTransferResultTotalFilesFailed { get; } = Register();

		public static string PayloadTransferResultTotalFilesSkipped { get; } = Register();

		public static string PayloadTransferResultTotalEmptyDirectoriesTransferred { get; } = Register();

		public static string PayloadTransferResultTotalEmptyDirectoriesFailed { get; } = Register();

		public static string PayloadTransferResultTotalEmptyDirectoriesSkipped { get; } = Register();

		public static string ServiceType { get; } = Register();

		public static string Host { get; } = Register();

		/// <summary>
		/// A new key needs the Register() initializer too, because without it the auto-property
		/// would be null.
		/// </summary>
		public static string TelemetryName { get; } = Register();
	}
}
