/*
 * Holds only string, integer and TimeSpan constants that name telemetry events, metrics and
 * dimension keys, and has no behavior of its own. Most names come in two spellings: a PascalCase
 * legacy form such as Status and a lower-case dotted form such as job.result. Separate
 * human-readable display names carry spaces and units in brackets. TelemetryItem uses these
 * strings as dictionary keys, so changing a string changes the key that every item carries. The
 * timing constants at the end give a metric collection interval and two wait limits.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry
{
	// ReSharper disable once InconsistentNaming
	internal static class TelemetryConstants
	{
		/// <summary>
		/// A count of decimal places; for example, Math.Round(12.3456, 2) gives 12.35.
		/// </summary>
		public const int TELEMETRY_DECIMAL_ACCURACY = 2;

		#region Events display names
		/// <summary>
		/// Display names are labels with spaces; the machine names for the same events are in the
		/// legacy-names region, so "Transfer Result" here pairs with "TransferResult" there.
		/// </summary>
		public const string TRANSFER_RESULT_EVENT_DISPLAY_NAME = "Transfer Result";
		public const string COMBINED_TRANSFER_RESULT_EVENT_DISPLAY_NAME = "Combined Transfer Result";
		public const string MACHINE_CONTEXT_EVENT_DISPLAY_NAME = "Machine Context";
		public const string RELATIVITY_CONTEXT_EVENT_DISPLAY_NAME = "Relativity Context";
		public const string TRANSFER_CONTEXT_EVENT_DISPLAY_NAME = "Transfer Context";
		public const string TRANSFER_API_CONTEXT_EVENT_DISPLAY_NAME = "Transfer API Context";
		/// <summary>
		/// The text says "directories" although the constant name says empty directories; its
		/// machine-name twin is TotalRequestedDirectories.
		/// </summary>
		public const string TOTAL_REQUESTED_EMPTY_DIRECTORIES_EVENT_DISPLAY_NAME = "Total requested directories";
		#endregion

		#region Metrics display names
		/// <summary>
		/// Metric display names put the unit in square brackets, such as [%], [bytes], [Mbps] and
		/// [sec], while the matching machine names below fold it into the word, as in
		/// AverageRateMbps.
		/// </summary>
		public const string CPU_TAPI_USAGE_METRIC_DISPLAY_NAME = "CPU TAPI Usage [%]";
		public const string CPU_TOTAL_MACHINE_USAGE_METRIC_DISPLAY_NAME = "CPU Machine Total Usage [%]";
		public const string RAM_TAPI_USAGE_METRIC_DISPLAY_NAME = "RAM TAPI Usage [bytes]";
		public const string CURRENT_DISK_QUEUE_LENGTH_METRIC_DISPLAY_NAME = "Current Disk Queue Length";
		public const string DISK_READS_BY_PROCESS_METRIC_DISPLAY_NAME = "Disk Reads/sec";
		public const string IDLE_TIME_BY_MACHINE_METRIC_DISPLAY_NAME = "% Idle Time";
		public const string HTTP_WEB_REQUESTS_AVERAGE_LIFETIME_BY_PROCESS_METRIC_DISPLAY_NAME = "HttpWebRequests Average Lifetime By Process";
		public const string HTTP_WEB_REQUESTS_AVERAGE_QUEUE_TIME_BY_PROCESS_METRIC_DISPLAY_NAME = "HttpWebRequests Average Queue Time By Process";
		public const string HTTP_WEB_REQUESTS_CREATED_PER_SECOND_METRIC_DISPLAY_NAME = "HttpWebRequests Created Per Second By Process";
		public const string HTTP_WEB_REQUESTS_QUEUED_PER_SECOND_METRIC_DISPLAY_NAME = "HttpWebRequests Queued Per Second By Process";
		public const string STATISTICS_AVERAGE_RATE_METRIC_DISPLAY_NAME = "Average Rate [Mbps]";
		public const string STATISTICS_CURRENT_FAILED_ITEMS_METRIC_DISPLAY_NAME = "Current Failed Items";
		public const string STATISTICS_CURRENT_SKIPPED_ITEMS_METRIC_DISPLAY_NAME = "Current Skipped Items";
		public const string STATISTICS_CURRENT_TRANSFERRED_BYTES_METRIC_DISPLAY_NAME = "Current Transferred Bytes";
		public const string STATISTICS_CURRENT_TRANSFERRED_ITEMS_METRIC_DISPLAY_NAME = "Current Transferred Items";
		public const string STATISTICS_CURRENT_TRANSFER_RATE_METRIC_DISPLAY_NAME = "Current Transfer Rate [Mbps]";
		public const string STATISTICS_ESTIMATED_TIME_METRIC_DISPLAY_NAME = "Estimated [sec]";
		public const string STATISTICS_PERCENTAGE_PROGRESS_METRIC_DISPLAY_NAME = "Progress [%]";
		/// <summary>
		/// This display name has no matching constant in the metric-names region.
		/// </summary>
		public const string DATA_FRAGMENTATION_METRIC_DISPLAY_NAME = "Data fragmentation bucket";
		#endregion

		#region Events legacy names
		/// <summary>
		/// Each LEGACY_ event name here holds the same string as the constant after it, so using
		/// either one produces the identical key.
		/// </summary>
		public const string LEGACY_TRANSFER_RESULT_EVENT_NAME = "TransferResult";
		public const string TRANSFER_RESULT_EVENT_NAME = "TransferResult";
		public const string LEGACY_COMBINED_TRANSFER_RESULT_EVENT_NAME = "CombinedTransferResult";
		public const string COMBINED_TRANSFER_RESULT_EVENT_NAME = "CombinedTransferResult";
		public const string LEGACY_MACHINE_CONTEXT_EVENT_NAME = "MachineContext";
		public const string MACHINE_CONTEXT_EVENT_NAME = "MachineContext";
		public const string LEGACY_RELATIVITY_CONTEXT_EVENT_NAME = "RelativityContext";
		public const string RELATIVITY_CONTEXT_EVENT_NAME = "RelativityContext";
		public const string LEGACY_TRANSFER_CONTEXT_EVENT_NAME = "TransferContext";
		public const string TRANSFER_CONTEXT_EVENT_NAME = "TransferContext";
		public const string LEGACY_TRANSFER_API_CONTEXT_EVENT_NAME = "TransferApiContext";
		public const string TRANSFER_API_CONTEXT_EVENT_NAME = "TransferApiContext";
		/// <summary>
		/// These event names have no LEGACY_ twin; TotalRequestedBytes is also the text of
		/// LEGACY_TOTAL_REQUESTED_BYTES_DIMENSION, which is harmless only because events and
		/// dimensions are separate kinds of keys.
		/// </summary>
		public const string STATISTICS_TOTAL_BYTES_EVENT_NAME = "TotalRequestedBytes";
		public const string STATISTICS_TOTAL_ITEMS_EVENT_NAME = "TotalRequestedItems";
		public const string TOTAL_REQUESTED_EMPTY_DIRECTORIES_EVENT_NAME = "TotalRequestedDirectories";
		public const string ITEM_FAILED_EVENT_NAME = "ItemFailed";
		public const string ENUMERATION_RESULT_EVENT_NAME = "EnumerationResult";
		public const string HTTP_STATISTICS_EVENT_NAME = "HttpStatistics";
		#endregion

		#region Metrics legacy names
		/// <summary>
		/// Metric machine names are PascalCase with no spaces or brackets, so they can be used
		/// where a plain identifier-like key is needed, unlike the display names above.
		/// </summary>
		public const string CPU_TAPI_USAGE_METRIC_NAME = "TapiProcessCpuUsage";
		public const string CPU_TOTAL_MACHINE_USAGE_METRIC_NAME = "TotalMachineCpuUsage";
		public const string RAM_TAPI_USAGE_METRIC_NAME = "TapiProcessRamUsage";
		public const string CURRENT_DISK_QUEUE_LENGTH_METRIC_NAME = "CurrentDiskQueueLength";
		public const string DISK_READS_BY_PROCESS_METRIC_NAME = "DiskReadsPerSec";
		public const string IDLE_TIME_BY_MACHINE_METRIC_NAME = "PercentageIdleTime";
		public const string HTTP_WEB_REQUESTS_AVERAGE_LIFETIME_BY_PROCESS_METRIC_NAME = "HttpWebRequestsAverageLifetimeByProcess";
		public const string HTTP_WEB_REQUESTS_AVERAGE_QUEUE_TIME_BY_PROCESS_METRIC_NAME = "HttpWebRequestsAverageQueueTimeByProcess";
		public const string HTTP_WEB_REQUESTS_CREATED_PER_SECOND_METRIC_NAME = "HttpWebRequestsCreatedPerSecondByProcess";
		public const string HTTP_WEB_REQUESTS_QUEUED_PER_SECOND_METRIC_NAME = "HttpWebRequestsQueuedPerSecondByProcess";
		public const string STATISTICS_AVERAGE_RATE_METRIC_NAME = "AverageRateMbps";
		public const string STATISTICS_CURRENT_FAILED_ITEMS_METRIC_NAME = "CurrentFailedItems";
		public const string STATISTICS_CURRENT_SKIPPED_ITEMS_METRIC_NAME = "CurrentSkippedItems";
		public const string STATISTICS_CURRENT_TRANSFERRED_BYTES_METRIC_NAME = "CurrentTransferredBytes";
		public const string STATISTICS_CURRENT_TRANSFERRED_ITEMS_METRIC_NAME = "CurrentTransferredItems";
		public const string STATISTICS_CURRENT_TRANSFER_RATE_METRIC_NAME = "CurrentTransferRateMbps";
		/// <summary>
		/// The unit is spelled out in the name, seconds, matching the [sec] label of its display
		/// name.
		/// </summary>
		public const string STATISTICS_ESTIMATED_TIME_METRIC_NAME = "EstimatedInSeconds";
		public const string STATISTICS_PERCENTAGE_PROGRESS_METRIC_NAME = "PercentageProgress";
		#endregion

		#region Dimensions legacy names
		/// <summary>
		/// Legacy dimension keys are PascalCase words; many have a dotted counterpart in the next
		/// region, for example TotalTransferredFiles and job.successful_count.
		/// </summary>
		public const string LEGACY_STATUS_DIMENSION = "Status";
		public const string LEGACY_TOTAL_BYTES_TRANSFERRED_DIMENSION = "TotalTransferredBytes";
		public const string LEGACY_TOTAL_FILES_TRANSFERRED_DIMENSION = "TotalTransferredFiles";
		public const string LEGACY_TOTAL_FILES_SKIPPED_DIMENSION = "TotalFilesSkipped";
		public const string LEGACY_TOTAL_FILES_FAILED_DIMENSION = "TotalFilesFailed";
		public const string LEGACY_ELAPSED_IN_SECONDS_DIMENSION = "ElapsedInSeconds";
		public const string LEGACY_TOTAL_EMPTY_DIRECTORIES_TRANSFERRED_DIMENSION = "TotalTransferredEmptyDirectories";
		public const string LEGACY_TOTAL_EMPTY_DIRECTORIES_FAILED_DIMENSION = "TotalEmptyDirectoriesFailed";
		public const string LEGACY_TOTAL_EMPTY_DIRECTORIES_SKIPPED_DIMENSION = "TotalEmptyDirectoriesSkipped";
		public const string LEGACY_TOTAL_REQUESTED_BYTES_DIMENSION = "TotalRequestedBytes";
		public const string LEGACY_TOTAL_REQUESTED_FILES_DIMENSION = "TotalRequestedFiles";
		public const string LEGACY_EXCEPTION_TYPE_DIMENSION = "ExceptionType";
		public const string LEGACY_EXCEPTION_MSG_DIMENSION = "ExceptionMessage";
		/// <summary>
		/// MostFrequentFailure corresponds to job.failure_reason, and ErrorCategory corresponds to
		/// job.failure_category, even though the legacy constant names do not say dimension.
		/// </summary>
		public const string LEGACY_MOST_FREQUENT_FAILURE = "MostFrequentFailure";
		public const string LEGACY_ITEM_FAILED_REASON = "ItemFailedReason";
		public const string LEGACY_ITEM_EXCEPTION = "ItemException";
		public const string LEGACY_FAILURE_CATEGORY = "ErrorCategory";
		#endregion

		#region Dimension names
		/// <summary>
		/// Current dimension keys are lower-case dotted paths whose first segment groups them, such
		/// as job., enumeration., exception., data_set. and tapi.; each key can appear at most once
		/// per item because items store them in a Dictionary.
		/// </summary>
		public const string STATUS_DIMENSION = "job.result";
		public const string TOTAL_BYTES_TRANSFERRED_DIMENSION = "job.total_bytes";
		public const string TOTAL_FILES_TRANSFERRED_DIMENSION = "job.successful_count";
		public const string TOTAL_FILES_SKIPPED_DIMENSION = "job.skipped_count";
		public const string TOTAL_FILES_FAILED_DIMENSION = "job.errored_count";
		/// <summary>
		/// The constant name lacks the _DIMENSION suffix, but the string is a job.-prefixed
		/// dimension key like its neighbours.
		/// </summary>
		public const string ELAPSED = "job.duration";
		public const string TOTAL_EMPTY_DIRECTORIES_TRANSFERRED_DIMENSION = "job.empty_directories.successful_count";
		public const string TOTAL_EMPTY_DIRECTORIES_FAILED_DIMENSION = "job.empty_directories.errored_count";
		public const string TOTAL_EMPTY_DIRECTORIES_SKIPPED_DIMENSION = "job.empty_directories.skipped_count";
		public const string TOTAL_EMPTY_DIRECTORIES_REQUESTED_DIMENSION = "job.empty_directories.requested_count";
		public const string TOTAL_REQUESTED_BYTES_DIMENSION = "job.requested_bytes";
		public const string TOTAL_REQUESTED_FILES_DIMENSION = "job.requested_count";
		/// <summary>
		/// Enumeration timing has start, end and duration keys, mirroring the job.start_time and
		/// job.end_time keys further down.
		/// </summary>
		public const string ENUMERATION_START_TIME_DIMENSION = "enumeration.start_time";
		public const string ENUMERATION_END_TIME_DIMENSION = "enumeration.end_time";
		public const string ENUMERATION_ELAPSED_DIMENSION = "enumeration.duration";
		public const string EXCEPTION_TYPE_DIMENSION = "exception.type";
		public const string EXCEPTION_MSG_DIMENSION = "exception.message";
		public const string MOST_FREQUENT_FAILURE = "job.failure_reason";
		public const string FAILURE_CATEGORY = "job.failure_category";
		public const string START_TIME_DIMENSION = "job.start_time";
		public const string END_TIME_DIMENSION = "job.end_time";
		/// <summary>
		/// Five fragmentation buckets whose strings cover contiguous size ranges: 0 to 1 MB, 1 to 4
		/// MB, 4 to 128 MB, 128 MB to 1 GB, and 1 GB to 1 PB. The total count key follows them.
		/// </summary>
		public const string DATA_SET_0_MB_TO_1_MB_DIMENSION = "data_set.fragmentation.0_to_1_mb";
		public const string DATA_SET_1_MB_TO_4_MB_DIMENSION = "data_set.fragmentation.1_mb_to_4_mb";
		public const string DATA_SET_4_MB_TO_128_MB_DIMENSION = "data_set.fragmentation.4_mb_to_128_mb";
		public const string DATA_SET_128_MB_TO_1_MB_DIMENSION = "data_set.fragmentation.128_mb_to_1_gb";
		public const string DATA_SET_1_GB_TO_1_PB_DIMENSION = "data_set.fragmentation.1_gb_to_1_pb";
		public const string DATA_SET_TOTAL_COUNT_DIMENSION = "data_set.total_count";
		/// <summary>
		/// HTTP statistics sit under job.http_statistics and give successful count, total count and
		/// total request length.
		/// </summary>
		public const string HTTP_STATISTICS_SUCCESSFUL_REQUESTS_DIMENSION = "job.http_statistics.success_request_count";
		public const string HTTP_STATISTICS_TOTAL_REQUESTS_DIMENSION = "job.http_statistics.total_request_count";
		public const string HTTP_STATISTICS_TOTAL_LENGTH_DIMENSION = "job.http_statistics.total_request_length";
		/// <summary>
		/// These three legacy keys are interleaved with current ones; their dotted counterparts are
		/// service.version, tapi.provider_name and tapi.client.name below.
		/// </summary>
		public const string LEGACY_TRANSFER_API_VERSION = "TransferApiVersion";
		public const string LEGACY_TRANSFER_API_MODE = "TransferApiMode";
		public const string LEGACY_CLIENT_NAME_DIMENSION = "ClientApplicationName";
		/// <summary>
		/// Constants ending in _NAME here are keys, while SERVICE_NAME, SYSTEM and TEAM_ID further
		/// down are values written under such keys.
		/// </summary>
		public const string GARMEVEX_SERVICE_NAME_NAME = "service.name";
		public const string GARMEVEX_APPLICATION_ID_NAME = "application.guid";
		public const string GARMEVEX_APPLICATION_VERSION_NAME = "application.version";
		public const string GARMEVEX_TEAM_ID_NAME = "r1.team.id";
		public const string SYSTEM_NAME = "System";
		public const string COMPONENT_NAME = "Component";
		public const string TEAM_ID = "PTCI-1615";
		/// <summary>
		/// TelemetryItem writes this value under service.name in every constructor call, so every
		/// item carries it.
		/// </summary>
		public const string SERVICE_NAME = "transfer-api-azure";
		public const string APPLICATION_ID = "00000000-0000-0000-0000-000000000000";
		/// <summary>
		/// The value paired with the System key above, which is kept as a separate constant.
		/// </summary>
		public const string SYSTEM = "Transfer";
		/// <summary>
		/// The key is service.version, which is distinct from application.version above, so both
		/// can coexist in one item.
		/// </summary>
		public const string TRANSFER_API_VERSION = "service.version";
		public const string TRANSFER_API_MODE = "tapi.provider_name";
		public const string CLIENT_NAME_DIMENSION = "tapi.client.name";
		/// <summary>
		/// Legacy machine-context keys; the dotted block that follows gives the current key for
		/// most of them, such as MachineName and host.name.
		/// </summary>
		public const string LEGACY_MACHINE_NAME = "MachineName";
		public const string LEGACY_OS_PLATFORM = "OSPlatform";
		public const string LEGACY_OS_VERSION = "OSVersion";
		public const string LEGACY_OS_ARCHITECTURE = "OSArchitecture";
		public const string LEGACY_FRAMEWORK_VERSION = "FrameworkVersion";
		public const string LEGACY_FRAMEWORK_DESCRIPTION = "FrameworkDescription";
		public const string LEGACY_PROCESSOR_COUNT = "ProcessorCount";
		public const string LEGACY_PROCESS_ARCHITECTURE = "ProcessArchitecture";
		public const string LEGACY_NETWORK_INTERFACES = "NetworkInterfaces";
		public const string LEGACY_DRIVE_TYPE = "DriveType";
		public const string LEGACY_DRIVE_FORMAT = "DriveFormat";
		public const string LEGACY_DRIVE_TOTAL_SIZE = "DriveTotalSize";
		public const string LEGACY_DRIVE_TOTAL_FREE_SPACE = "DriveTotalFreeSpace";
		/// <summary>
		/// The two percentage keys have no dotted counterpart in this class.
		/// </summary>
		public const string LEGACY_DRIVE_TOTAL_FREE_SPACE_PERCENT = "DriveTotalFreeSpacePercent";
		public const string LEGACY_DRIVE_AVAILABLE_FREE_SPACE = "DriveAvailableFreeSpace";
		public const string LEGACY_DRIVE_AVAILABLE_FREE_SPACE_PERCENT = "DriveAvailableFreeSpacePercent";
		/// <summary>
		/// Several of these keys reuse host., os., process. and system.filesystem. prefixes rather
		/// than a job. or tapi. prefix.
		/// </summary>
		public const string MACHINE_NAME = "host.name";
		public const string OS_PLATFORM = "os.type";
		public const string OS_VERSION = "os.version";
		public const string OS_ARCHITECTURE = "host.arch";
		public const string FRAMEWORK_VERSION = "process.runtime.version";
		public const string FRAMEWORK_DESCRIPTION = "process.runtime.name";
		public const string PROCESSOR_COUNT = "host.cpu_count";
		public const string PROCESS_ARCHITECTURE = "process.arch";
		public const string NETWORK_INTERFACES = "net.interface_type";
		public const string DRIVE_TYPE = "system.filesystem.mount_type";
		public const string DRIVE_FORMAT = "system.filesystem.type";
		public const string DRIVE_TOTAL_SIZE = "system.filesystem.total_bytes";
		public const string DRIVE_TOTAL_FREE_SPACE = "system.filesystem.free_bytes";
		public const string DRIVE_AVAILABLE_FREE_SPACE = "system.filesystem.available_free_bytes";
		/// <summary>
		/// These two strings equal TOTAL_REQUESTED_BYTES_DIMENSION and
		/// TOTAL_REQUESTED_FILES_DIMENSION, so adding both constants of a pair to one item's
		/// dictionary makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public const string STATISTICS_TOTAL_BYTES_DIMENSION = "job.requested_bytes";
		public const string STATISTICS_TOTAL_ITEMS_DIMENSION = "job.requested_count";
		/// <summary>
		/// Legacy tenant keys split into source and destination, three each, with dotted versions
		/// under tapi.source and tapi.destination below.
		/// </summary>
		public const string LEGACY_RELATIVITY_CONTEXT_SOURCE_VERSION = "RelativitySourceVersion";
		public const string LEGACY_RELATIVITY_CONTEXT_SOURCE_TENANT_ID = "RelativitySourceTenantId";
		public const string LEGACY_RELATIVITY_CONTEXT_SOURCE_TENANT_NAME = "RelativitySourceTenantName";
		public const string LEGACY_RELATIVITY_CONTEXT_DESTINATION_VERSION = "RelativityDestinationVersion";
		public const string LEGACY_RELATIVITY_CONTEXT_DESTINATION_TENANT_ID = "RelativityDestinationTenantId";
		public const string LEGACY_RELATIVITY_CONTEXT_DESTINATION_TENANT_NAME = "RelativityDestinationTenantName";
		public const string RELATIVITY_CONTEXT_SOURCE_VERSION = "tapi.source.tenant_version";
		public const string RELATIVITY_CONTEXT_SOURCE_TENANT_ID = "tapi.source.tenant_guid";
		public const string RELATIVITY_CONTEXT_SOURCE_TENANT_NAME = "tapi.source.tenant_name";
		public const string RELATIVITY_CONTEXT_DESTINATION_VERSION = "tapi.destination.tenant_version";
		public const string RELATIVITY_CONTEXT_DESTINATION_TENANT_ID = "tapi.destination.tenant_guid";
		public const string RELATIVITY_CONTEXT_DESTINATION_TENANT_NAME = "tapi.destination.tenant_name";
		/// <summary>
		/// These two keys are PascalCase but carry no LEGACY_ prefix.
		/// </summary>
		public const string PROCESS_NAME_DIMENSION = "ProcessName";
		public const string EXCEPTION = "Exception";
		/// <summary>
		/// Legacy transfer-context keys cover direction, root location, retry policy and the
		/// Options flags; each has a dotted counterpart starting at TRANSFER_DIRECTION.
		/// </summary>
		public const string LEGACY_TRANSFER_DIRECTION = "TransferDirection";
		public const string LEGACY_TRANSFER_ROOT_LOCATION = "WellKnownRelativityLocation";
		public const string LEGACY_TRANSFER_RETRY_POLICY_TYPE = "RetryPolicyType";
		public const string LEGACY_TRANSFER_RETRY_POLICY_DELTA_BACKOFF = "RetryPolicyDeltaBackoff";
		public const string LEGACY_TRANSFER_RETRY_POLICY_MAX_ATTEMPTS = "RetryPolicyMaxAttempts";
		public const string LEGACY_TRANSFER_OPTIONS_DISABLE_CHECKSUM_VALIDATION_FOR_DOWNLOAD = "OptionsDisableChecksumValidationForDownload";
		public const string LEGACY_TRANSFER_OPTIONS_DISABLE_ENUMERATION = "OptionsDisableEnumeration";
		public const string LEGACY_TRANSFER_OPTIONS_FOLLOW_DIRECTORY_SYMLINKS = "OptionsFollowDirectorySymlinks";
		public const string LEGACY_TRANSFER_OPTIONS_IS_DEFAULT_CUSTOM_ATTRIBUTES_POLICY = "OptionsIsDefaultCustomAttributesPolicy";
		public const string LEGACY_TRANSFER_OPTIONS_IS_DEFAULT_EXCLUSION_POLICY = "OptionsIsDefaultExclusionPolicy";
		public const string LEGACY_TRANSFER_OPTIONS_IS_DEFAULT_OVERWRITE_POLICY = "OptionsIsDefaultOverwritePolicy";
		public const string LEGACY_TRANSFER_OPTIONS_ONLY_FILES = "OptionsOnlyFiles";
		public const string LEGACY_TRANSFER_OPTIONS_RECURSIVE = "OptionsRecursive";
		public const string LEGACY_TRANSFER_OPTIONS_CALCULATE_SHA_HASHES = "OptionsCalculateShaHashes";
		public const string LEGACY_TRANSFER_OPTIONS_SKIP_TOP_LEVEL_DIRECTORY = "OptionsSkipTopLevelDirectory";
		/// <summary>
		/// The direction is stored under job.option, not under a key containing the word direction.
		/// </summary>
		public const string TRANSFER_DIRECTION = "job.option";
		/// <summary>
		/// This key has no legacy counterpart in this class.
		/// </summary>
		public const string TRANSFER_OBJECT_TYPE = "job.object_type";
		public const string TRANSFER_ROOT_LOCATION = "storage.root_location";
		/// <summary>
		/// Retry policy keys use a short retry. prefix, unlike the tapi.options. keys that follow.
		/// </summary>
		public const string TRANSFER_RETRY_POLICY_TYPE = "retry.policy";
		public const string TRANSFER_RETRY_POLICY_DELTA_BACKOFF = "retry.backoff";
		public const string TRANSFER_RETRY_POLICY_MAX_ATTEMPTS = "retry.max";
		public const string TRANSFER_OPTIONS_DISABLE_CHECKSUM_VALIDATION_FOR_DOWNLOAD = "tapi.options.disable_checksum_validation_for_download";
		public const string TRANSFER_OPTIONS_DISABLE_ENUMERATION = "tapi.options.disable_enumeration";
		public const string TRANSFER_OPTIONS_FOLLOW_DIRECTORY_SYMLINKS = "tapi.options.follow_directory_symlinks";
		public const string TRANSFER_OPTIONS_IS_DEFAULT_CUSTOM_ATTRIBUTES_POLICY = "tapi.options.is_default_custom_attributes_policy";
		public const string TRANSFER_OPTIONS_IS_DEFAULT_EXCLUSION_POLICY = "tapi.options.is_default_exclusion_policy";
		public const string TRANSFER_OPTIONS_IS_DEFAULT_OVERWRITE_POLICY = "tapi.options.is_default_overwrite_policy";
		public const string TRANSFER_OPTIONS_ONLY_FILES = "tapi.options.only_files";
		public const string TRANSFER_OPTIONS_RECURSIVE = "tapi.options.recursive";
		public const string TRANSFER_OPTIONS_CALCULATE_SHA_HASHES = "tapi.options.calculateshahashes";
		public const string TRANSFER_OPTIONS_SKIP_TOP_LEVEL_DIRECTORY = "tapi.options.skip_top_level_directory";
		/// <summary>
		/// The two speed-limit keys have no legacy counterpart in this class.
		/// </summary>
		public const string TRANSFER_OPTIONS_MAXIMUM_DOWNLOAD_SPEED = "tapi.options.maximum_download_speed";
		public const string TRANSFER_OPTIONS_MAXIMUM_UPLOAD_SPEED = "tapi.options.maximum_upload_speed";

		/// <summary>
		/// This string is the same as MetricRequestContent.CORRELATION_ID_PROPERTY_NAME below.
		/// </summary>
		public const string NEW_RELIC_CORRELATION_ID_NAME = "CorrelationID";
		public const string NEW_RELIC_TIMESTAMP_NAME = "UtcTimestamp";
		/// <summary>
		/// TelemetryItem writes its correlation id under this key in every constructor call.
		/// </summary>
		public const string GARMEVEX_JOB_ID_NAME = "job.id";
		public const string GARMEVEX_RETENTION_NAME = "garmevex.data_retention.export_for_reporting";

		#endregion

		#region Const

		/// <summary>
		/// Thirty seconds between metric collections, so a two-minute run yields about four
		/// samples.
		/// </summary>
		public static readonly TimeSpan COLLECT_METRICS_FREQUENCY = TimeSpan.FromSeconds( 30 );

		/// <summary>
		/// The overall wait limit is 120 seconds, which is four times the 30-second limit per
		/// action.
		/// </summary>
		public static readonly TimeSpan MAX_WAIT_ON_TELEMETRY = TimeSpan.FromSeconds( 120 );
		public static readonly TimeSpan MAX_WAIT_ON_TELEMETRY_ACTION = TimeSpan.FromSeconds( 30 );

		/// <summary>
		/// Property names, in PascalCase, for the parts of a metric request: the metric, its custom
		/// data and a correlation id.
		/// </summary>
		internal static class MetricRequestContent
		{
			// ReSharper disable once InconsistentNaming
			public const string METRIC_PROPERTY_NAME = "Metric";
			public const string CUSTOM_DATA_PROPERTY_NAME = "CustomData";
			public const string CORRELATION_ID_PROPERTY_NAME = "CorrelationID";
		}

		#endregion
	}
}
