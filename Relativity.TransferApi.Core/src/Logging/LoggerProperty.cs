/*
 * Supplies the names used as log property keys across the library. Each static property's value is
 * its own name: Register returns the caller name that the compiler supplies through
 * CallerMemberName, so Component holds "Component" and ResultsTotalBytesTransferred holds
 * "ResultsTotalBytesTransferred". Renaming a property therefore changes the key written to every
 * log, and anything that matches logs by that key has to change with it. Values are computed once,
 * when the class is first used, and do not change afterwards.
 */
using System.Runtime.CompilerServices;

namespace Relativity.TransferApi.Core.Logging
{
	internal class LoggerProperty
	{
		/// <summary>
		/// No argument is passed, so the compiler fills in the property name. Passing a string
		/// explicitly would replace the name with that string.
		/// </summary>
		public static string Component { get; } = Register();

		public static string CorrelationId { get; } = Register();

        public static string RunId { get; } = Register();

        /// <summary>
        /// The order of declaration has no effect on the values, because each one depends only on
        /// its own member name.
        /// </summary>
        public static string ResultsTimestamp { get; } = Register();

		public static string ResultsTotalBytesTransferred { get; } = Register();

		public static string ResultsTotalFilesTransferred { get; } = Register();

		public static string ResultsTotalFilesFailed { get; } = Register();

		public static string ResultsTotalFilesSkipped { get; } = Register();

		public static string ResultsTotalEmptyDirectoriesTransferred { get; } = Register();

		public static string ResultsTotalEmptyDirectoriesSkipped { get; } = Register();

		public static string ResultsTotalEmptyDirectoriesFailed { get; } = Register();

		public static string ResultStatus { get; } = Register();

		public static string ResultStatusCode { get; } = Register();

		public static string ResultsTotalBytesRequested { get; } = Register();

		public static string ResultsTotalFilesRequested { get; } = Register();

		public static string ResultsTotalEmptyDirectoriesRequested { get; } = Register();

		public static string ResultsFailureCategory { get; } = Register();

		public static string Source { get; } = Register();

		public static string Destination { get; } = Register();

		public static string Exception { get; } = Register();

        public static string Type { get; } = Register();

        public static string Frequency { get; } = Register();

        public static string ResultFromEnumeration { get; } = Register();

		public static string ResultFromTransfer { get; } = Register();

		public static string OptionalTaskStatus { get; } = Register();

        public static string OptionalTaskIsCompleted { get; } = Register();

        public static string OptionalTaskIsCanceled { get; } = Register();

        public static string OptionalTaskIsFaulted { get; } = Register();

        /// <summary>
        /// Keys read exactly as the member is spelled, for example OptionsRetryPolicyMaxAttempts,
        /// with no separators or prefixes added.
        /// </summary>
        public static string OptionsRetryPolicyType { get; } = Register();

		public static string OptionsRetryPolicyDeltaBackoff { get; } = Register();

		public static string OptionsRetryPolicyMaxAttempts { get; } = Register();

		public static string OptionsDisableChecksumValidationForDownload { get; } = Register();

		public static string OptionsDisableEnumeration { get; } = Register();

		public static string OptionsFollowDirectorySymlinks { get; } = Register();

		public static string OptionsIsDefaultCustomAttributesPolicy { get; } = Register();

		public static string OptionsIsDefaultExclusionPolicy { get; } = Register();

		public static string OptionsIsDefaultOverwritePolicy { get; } = Register();

		public static string OptionsBehavior { get; } = Register();

		public static string OptionsRecursive { get; } = Register();

		public static string OptionsCalculateShaHashes { get; } = Register();

		public static string OptionsSkipTopLevelDirectory { get; } = Register();

		public static string OptionsMaximumDownloadSpeed { get; } = Register();

		public static string OptionsMaximumUploadSpeed { get; } = Register();

		public static string Attribute { get; } = Register();

		public static string EnumerationTotalBytes { get; } = Register();

		public static string EnumerationBuckets { get; } = Register();

		public static string EnumerationTotalFiles { get; } = Register();

		public static string EnumerationTotalEmptyDirectories { get; } = Register();

		public static string EnumerationDisabled { get; } = Register();

		public static string TransferDirection { get; } = Register();

		public static string TransferObjectType { get; } = Register();

		/// <summary>
		/// RelativityContextEnricher writes this key and the five that follow: first the three
		/// source keys, then the three destination keys, for each event.
		/// </summary>
		public static string RelativitySourceTenantId { get; } = Register();

        public static string RelativitySourceTenantName { get; } = Register();

        public static string RelativitySourceVersion { get; } = Register();

        public static string RelativityDestinationTenantId { get; } = Register();

        public static string RelativityDestinationTenantName { get; } = Register();

        public static string RelativityDestinationVersion { get; } = Register();

		public static string RetryAttempt { get; } = Register();

		public static string ActivityName { get; } = Register();

        public static string MetadataAttributeName { get; } = Register();

        public static string MetadataAttributeValue { get; } = Register();

        public static string MetadataAttributeValueString { get; } = Register();

        public static string StartTime { get; } = Register();

        public static string EndTime { get; } = Register();

        public static string ExceptionCount { get; } = Register();

        public static string ExceptionType { get; } = Register();
        /// <summary>
        /// Properties declared on adjacent lines still get distinct values, because each
        /// initializer sees its own member name.
        /// </summary>
        public static string ErrorCode { get; } = Register();

        public static string TelemetryName { get; } = Register();

        public static string TotalHttpRequestsCount { get; } = Register();

        public static string SuccessHttpRequestsCount { get; } = Register();

        public static string HttpRequestsContentLength { get; } = Register();

        public static string HttpStatisticsOrigin { get; } = Register();

        public static string Timeout { get; } = Register();

        public static string SinkType { get; } = Register();

        public static string ConvertedType { get; } = Register();
        /// <summary>
        /// Like every other key here, this one is an independent string; no grouping or nesting is
        /// implied by the name.
        /// </summary>
        public static string SymlinkPath { get; } = Register();
        public static string SymlinkTarget { get; } = Register();

        public static string SucceededCount { get; } = Register();

        public static string FailedCount { get; } = Register();

        public static string SkippedCount { get; } = Register();

        public static string CurrentItemsCount { get; } = Register();

        public static string RxCounter { get; } = Register();

        public static string ResultFailedFiles { get; } = Register();

        public static string ResultSkippedFiles { get; } = Register();

        public static string ResultTransferredFiles { get; } = Register();

        public static string IsGuardForFilesTransfer { get; } = Register();

        public static string HttpStatusCode { get; } = Register();

        public static string HResult { get; } = Register();

        /// <summary>
        /// Protected, so a derived class can declare further keys the same way. Given an explicit
        /// argument, it returns that string unchanged; for example, Register("x") gives "x".
        /// </summary>
        protected static string Register([CallerMemberName] string callerName = "") => callerName;
    }
}
