using System;
using System.IO;

#pragma warning disable SA1313

namespace CallaRo.Core;

/// <summary>
/// Shared names and limits for telemetry attributes, log locations, retry counts and Windows error
/// codes; values are read by code outside this class, so renaming a string changes what is emitted.
/// </summary>
internal static class Constants
{
    public static readonly Guid CONFIGURATION_REQUEST_CORRELATION_ID = new Guid("6023e3bf-88d8-4ca0-b5f7-2e029ca00fbc");

    public const string APPLICATION_ID = "00000000-0000-0000-0000-000000000000";
    public const string TEAM_ID = "PTCI-1615";

    public const string SERVICE_NAME = "transfer-sdk-client";
    public const string TAPI_SERVICE_NAME = "transfer-api-azure";

    /// <summary>
    /// Attribute keys attached to job telemetry; the dotted names are the keys sent, so they must
    /// stay stable for anything that queries them.
    /// </summary>
    public const string JOB_ID = "job.id";
    public const string NAME = "name";
    public const string EVENT_NAME = "event.name";
    public const string START_TIME = "job.start_time";
    public const string ELAPSED = "job.duration";
    public const string END_TIME = "job.end_time";

    public const string EXCEPTION_TYPE = "exception.type";
    public const string EXCEPTION_MSG = "exception.message";
    public const string STATUS = "job.result";
    public const string TOTAL_BYTES_TRANSFERRED = "job.total_bytes";
    public const string TOTAL_FILES_TRANSFERRED = "job.successful_count";
    public const string TOTAL_FILES_SKIPPED = "job.skipped_count";
    public const string TOTAL_FILES_FAILED = "job.errored_count";
    public const string TOTAL_EMPTY_DIRECTORIES_TRANSFERRED = "job.empty_directories.successful_count";
    public const string TOTAL_EMPTY_DIRECTORIES_FAILED = "job.empty_directories.errored_count";
    public const string TOTAL_EMPTY_DIRECTORIES_SKIPPED = "job.empty_directories.skipped_count";
    public const string MOST_FREQUENT_FAILURE = "job.failure_reason";

    /// <summary>
    /// Event names written with the job attributes above to mark the start and end of a job.
    /// </summary>
    public const string JOB_STARTED_EVENT = "Job Started";
    public const string JOB_FINISHED_EVENT = "Job Finished";

    public const string LOG_SYSTEM = "Transfer";
    public const string LOG_COMPONENT = "TransferSDK";
    public const string LOG_FILE_NAME = "transfer.log";

    /// <summary>
    /// Computed on every read, so it follows the current user's roaming application data folder;
    /// for example it ends in Relativity\TransferSDK on Windows.
    /// </summary>
    public static string LogDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Relativity",
        LOG_COMPONENT);

    /// <summary>
    /// Logs endpoint for open telemetry.
    /// </summary>
    public const string OPEN_TELEMETRY_LOGS_ENDPOINT = "/garmevex/v1/logs";

    /// <summary>
    /// Metrics endpoint.
    /// </summary>
    public const string OPEN_TELEMETRY_METRICS_ENDPOINT = "/garmevex/v1/metrics";

    /// <summary>
    /// Attribute name for the component that is generating your logs
    /// </summary>
    public const string GARMEVEX_SERVICE_NAME_NAME = "service.name";

    /// <summary>
    /// Attribute name for the client application sending messages, the registered Application GUID
    /// </summary>
    public const string GARMEVEX_APPLICATION_ID_NAME = "application.guid";

    /// <summary>
    /// Attribute name for the client application version
    /// </summary>
    public const string GARMEVEX_APPLICATION_VERSION_NAME = "application.version";

    /// <summary>
    /// Attribute name for the team nominated as owning the data
    /// </summary>
    public const string GARMEVEX_TEAM_ID_NAME = "r1.team.id";

    public const string SYSTEM_NAME = "System";
    public const string COMPONENT_NAME = "Component";
    public const string SYSTEM = "Transfer";

    /// <summary>
    /// Retry limits here count total attempts where a comment says 1 + n retries; RetryPolicies
    /// keeps the matching retry counts as its own constants, so the two must be changed together.
    /// </summary>
    public static readonly TimeSpan COLLECT_METRICS_FREQUENCY = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan REQUEST_TIMEOUT = TimeSpan.FromMinutes(3);
    /// <summary>
    /// Two attempts in total matches the single retry in RetryPolicies.OnUnauthorized.
    /// </summary>
    public const int MAX_UNAUTHORIZED_ATTEMPTS = 2;
    public const int MAX_RELATIVITY_CREDENTIALS_RETRIEVAL_ATTEMPTS = 3; //1 + 2 retries
    public const int MAX_HTTP_TRANSIENT_ERRORS_ATTEMPTS = 3; //1 + 2 retries

    /// <summary>
    /// With base 3 the waits are 3^1 = 3 and 3^2 = 9 seconds, since only two retries are allowed.
    /// </summary>
    public const int BASE_FOR_RETRIES_ON_HTTP_TRANSIENT_ERRORS = 3; //retries have be delayed by the following sequence: 3^1, 3^2 etc

    /// <summary>
    /// Max count of retries to be attempted when performing an HTTP POST data request to TAPI and the request fails due to it timing out.
    /// </summary>
    public const int MAX_RETRY_COUNT_ON_HTTP_REQUEST_TIMEOUT = 2;
    /// <summary>
    /// Five attempts matches the four retries in RetryPolicies.OnServiceUnavailable and the four
    /// delays in TransientHttpErrorPolicyProvider.
    /// </summary>
    public const int MAX_SERVICE_UNAVAILABLE_ATTEMPTS = 5; //1 + 4 retries

    /// <summary>
    /// The value of -1 is an agreed constant which indicates null for specific values.
    /// This value has been required and agreed upon to contain a constant value of negative one (-1)
    /// and may not be replaced with nullable or some other construct.
    /// </summary>
    public const long NULL_LONG = -1;

    /// <summary>
    /// ArtifactID of the admin workspace.
    /// </summary>
    public const int ADMIN_WORKSPACE_ID = -1;
    /// <summary>
    /// Win32 system error codes, compared against codes reported by failed file and network
    /// operations.
    /// </summary>
    public const int INSUFFICIENT_SYSTEM_RESOURCES_ERROR_CODE = 1450;
    public const int INSUFFICIENT_QUOTA_ERROR_CODE = 1453;
    public const int UNEXPECTED_NETWORK_ERROR_ERROR_CODE = 59;
    public const int DISK_FULL_ERROR_CODE = 112;
    public const int INVALID_NAME_ERROR_CODE = 123;
    public const int DEVICE_NOT_READY_ERROR_CODE = 21;
    public const int CLOUD_FILE_PROVIDER_NOT_RUNNING_ERROR_CODE = 362;
    public const int IO_DEVICE_ERROR_CODE = 1117;
    public const int NETWORK_PATH_NOT_FOUND_ERROR_CODE = 53;
    public const int FILE_NOT_FOUND_ERROR_CODE = 2;
    public const int CANNOT_ACCESS_FILE_ERROR_CODE = 1920;
    public const int BLOCKED_BY_ANTIVIRUS_ERROR_CODE = 225;
    public const int DEVICE_NOT_EXISTS_ERROR_CODE = 433;
    public const int SHARING_VIOLATION_ERROR_CODE = 32;
    public const int INVALID_PARAMETER_ERROR_CODE = 87;
    public const int LOGON_FAILURE_ERROR_CODE = 1326;
    public const int INVALID_FUNCTION_ERROR_CODE = 1;
    public const int INTERNAL_ERROR_ERROR_CODE = 1359;
    public const int FILE_INVALID_ERROR_CODE = 1006;
    public const int FILE_CORRUPT_ERROR_CODE = 1392;
    public const int NET_NAME_DELETED_ERROR_CODE = 64;
    public const int FILE_ALREADY_EXISTS_ERROR_CODE = 183;
    public const int FILE_USED_BY_ANOTHER_PROCESS = 11;
}
