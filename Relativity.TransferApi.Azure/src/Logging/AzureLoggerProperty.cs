using Relativity.TransferApi.Core.Logging;

namespace Relativity.TransferApi.Azure.Logging
{
	/// <summary>
	/// Log event property names of the storage part of the transfer, beside the common ones it
	/// inherits; each value is the member's own name.
	/// </summary>
	internal class AzureLoggerProperty : LoggerProperty
	{
		/// <summary>
		/// Every value is set once, when the class is first initialized, and cannot be reassigned.
		/// </summary>
		public static string BlockIdPrefix { get; } = Register();

		public static string BlockListIds { get; } = Register();

		public static string BlockListIdsOnStorage { get; } = Register();

		public static string CalculatedHash { get; } = Register();

		public static string ConflictPath { get; } = Register();

		public static string CreationServerTimeout { get; } = Register();

		public static string DestinationAccessCondition { get; } = Register();

		public static string DestinationType { get; } = Register();

		public static string DisableContentMD5Validation { get; } = Register();

		public static string Elapsed { get; } = Register();

		public static string FollowSymlink { get; } = Register();

		public static string HttpHeaders { get; } = Register();

		public static string HttpMethod { get; } = Register();

		public static string HttpStatusMessage { get; } = Register();

		public static string InnerMessage { get; } = Register();

		public static string MaxHttpConnections { get; } = Register();

		public static string MaximumExecutionTime { get; } = Register();

		public static string PreserveFileAttributes { get; } = Register();

		public static string PreserveSMBAttributes { get; } = Register();

		public static string PreserveSMBPermissions { get; } = Register();

		public static string Recursive { get; } = Register();

		public static string RemoteEnumerationSegmentSize { get; } = Register();

		public static string RequestContentLength { get; } = Register();

		public static string RequestDurationTime { get; } = Register();

		public static string RequestEndTime { get; } = Register();

		public static string RequestId { get; } = Register();

		public static string RequestStartTime { get; } = Register();

		public static string RequestTimeout { get; } = Register();

		public static string RetryPolicy { get; } = Register();

		public static string ServerTimeout { get; } = Register();

		public static string ServicePointMaxHttpConnections { get; } = Register();

		public static string SourceAccessCondition { get; } = Register();

		public static string SourceType { get; } = Register();

		public static string StoredHash { get; } = Register();

		public static string Token { get; } = Register();
	}
}
