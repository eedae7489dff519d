using System;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Interfaces
{
	/// <summary>
	/// Options controlling how a transfer is performed.
	/// </summary>
	public class TransferOptions
	{
		private long? _maximumDownloadSpeed;

		private long? _maximumUploadSpeed;

		/// <summary>
		/// Creates transfer options initialized with default values.
		/// </summary>
		public TransferOptions()
		{
			// Every default below is read from Constants or TransferConstants, so changing a
			// default there changes every new instance.
			OverwritePolicy = Constants.DefaultOverwritingPolicy;
			ExclusionPolicy = Constants.DefaultExclusionPolicy;
			RetryPolicy = Constants.DefaultRetryPolicy;
			CustomAttributesPolicy = Constants.DefaultCustomAttributesPolicy;
			Recursive = true;
			SkipTopLevelDirectory = false;
			MaximumExecutionTime = TransferConstants.DefaultMaximumExecutionTime;
			ServerTimeout = TransferConstants.DefaultServerTimeout;
			NetworkTimeout = TransferConstants.DefaultNetworkTimeout;
			CreationServerTimeout = TransferConstants.DefaultCreationServerTimeout;
			MaxHttpConnections = Constants.MaxHttpConnections;
			EnableChecksumValidationOnQualityCheck = true;
			// Both names share one backing value, so this assignment only repeats the value
			// already set on the line above.
			EnableFileChecksumValidation = EnableChecksumValidationOnQualityCheck; // to maintain backward compatibility
			DisableChecksumValidationForDownload = false;
			Behavior = TransferBehavior.AllItems;
			BufferedTelemetryFrequency = Constants.DEFAULT_METRICS_BUFFERING_INTERVAL;
			MaximumUploadSpeed = null;
			MaximumDownloadSpeed = null;
		}

		/// <summary>
		/// If <see langword="true"/> it uses the root directory path as name of destination directory. Otherwise, it only copies the contents of the root directory, without copying it.
		/// </summary>
		/// <example>(C:\SrcRoot, \\192.168.1.100\DstRoot)</example>
		/// <code>
		/// SkipTopLevelDirectory == true:
		///		\\192.168.1.100\DstRoot\*
		/// SkipTopLevelDirectory == false:
		///		\\192.168.1.100\DstRoot\SrcRoot\*
		/// </code>
		public bool SkipTopLevelDirectory { get; set; }

		[Obsolete("This property has been hidden, as Quality Check property is not yet available.")]
		public bool EnableFileChecksumValidation { get => EnableChecksumValidationOnQualityCheck; set => EnableChecksumValidationOnQualityCheck = value; }

		internal bool EnableChecksumValidationOnQualityCheck { get; set; }

		/// <summary>
		/// Indicates what action to take when a file already exists (e.g., overwrite, skip).
		/// </summary>
		public IFileOverwritingPolicy OverwritePolicy { get; set; }

		/// <summary>
		/// Allows caller to exclude certain files from being transferred. Note: This is on a file/folder level. If individual files within a folder need to be excluded, then files need to be specified specifically.
		/// </summary>
		public IFileExclusionPolicy ExclusionPolicy { get; set; }

		/// <summary>
		/// Defines retry rules when there is a transient error.
		/// </summary>
		public RetryPolicyDefinition RetryPolicy { get; set; }

		/// <summary>
		/// <para>Indicates maximum execution timeout of TAPI operation.</para>
		/// <para>This timeout applies to entire upload or download which might contain multiple transfer requests.</para>
		/// <para>This timeout is different from individual timeouts applied to particular transfer request.</para>
		/// <para>When handling huge data transfer, this timeout might be exceeded.</para>
		/// <para>Previous name of deprecated and removed property - <c>PerformanceTimeout</c>.</para>
		/// </summary>
		/// <remarks>
		/// WARNING: Setting this timeout does not guarantee that the entire TAPI operation might execute for less time.
		/// This timeout is just a soft parameter passed to cloud provider that only takes it into consideration
		/// while evaluating it's task performance. For S3 provider, if already started file or bucket transfer was completed, providers performance is not verified.
		/// So it finish it's task.
		/// WARNING: Setting this timeout is not recommended, because it might prevent TAPI from completing upload or download operations.
		/// Use it only if you know what you're doing. Default value is <see cref="TransferConstants.DefaultMaximumExecutionTime"/>.
		/// </remarks>
		internal TimeSpan MaximumExecutionTime { get; }

		/// <summary>
		/// Null means no cap. Any value below MINIMAL_TRANSFER_SPEED, including zero and negative
		/// values, is stored as 34. Example: setting 10 gives 34, and setting 100 keeps 100.
		/// </summary>
		public long? MaximumUploadSpeed
		{
			get => _maximumUploadSpeed;
			set
			{
				_maximumUploadSpeed = value is { } setMaximumUploadSpeed && setMaximumUploadSpeed < TransferConstants.MINIMAL_TRANSFER_SPEED
					? TransferConstants.MINIMAL_TRANSFER_SPEED
					: value;
			}
		}

		/// <summary>
		/// Same clamping rule as MaximumUploadSpeed: null stays null, and anything below 34 becomes
		/// 34.
		/// </summary>
		public long? MaximumDownloadSpeed
		{
			get => _maximumDownloadSpeed;
			set
			{
				_maximumDownloadSpeed = value is { } setMaximumDownloadSpeed && setMaximumDownloadSpeed < TransferConstants.MINIMAL_TRANSFER_SPEED
					? TransferConstants.MINIMAL_TRANSFER_SPEED
					: value;
			}
		}

		/// <summary>
		/// Indicates the timeout that is getting applied to mainly server operations like creating staging objects in cloud.
		/// </summary>
		internal TimeSpan ServerTimeout { get; }

		internal TimeSpan CreationServerTimeout { get; }

		/// <summary>
		/// Like TCP/IP, the timeout on operations performed by the TAPI over the network.
		/// </summary>
		internal TimeSpan NetworkTimeout { get; }

		/// <summary>
		/// <see langword="true"/> to recursively traverse all nested directories of specified root directory, <see langword="false"/> otherwise.
		/// </summary>
		public bool Recursive { get; set; }

		/// <summary>
		/// True traverses symlinks to folders when enumerating subdirectories of the root folder.
		/// </summary>
		public bool FollowDirectorySymlinks { get; set; }

		/// <summary>
		/// You can choose to set custom attributes.
		/// </summary>
		/// <remarks>In addition to setting <see cref="CustomAttributesPolicy"/>, in order to have the Transfer API set custom attributes or related Azure-specific attributes, you must also set AzureBlobOptions.StoreAdditionalAttributes.</remarks>
		public ICustomAttributesPolicy CustomAttributesPolicy { get; set; }

		/// <summary>
		/// The high level behavior setting for the transfer operation. Default is <see cref="TransferBehavior.AllItems"/>.
		/// </summary>
		public TransferBehavior Behavior { get; set; }

		/// <summary>
		/// Measures the total number of cpu/cores * 8 (conservative) of allowed http connections to use (if applicable).
		/// </summary>
		internal uint MaxHttpConnections { get; set; }

		[Obsolete("This property will be removed in the next version of Transfer API Azure provider.")]
		internal uint MaxParallelOperations { get; set; }

		internal TimeSpan BufferedTelemetryFrequency { get; set; }
		
		/// <summary>
		/// Skips the checksum check for any downloaded and unzipped files if <c>true</c>, does the check otherwise.
		/// </summary>
		public bool DisableChecksumValidationForDownload { get; set; }

		/// <summary>
		/// Skips the file enumeration if <c>true</c>, does enumeration otherwise.
		/// </summary>
		/// <remarks>
		/// We recommend setting this value to <c>true</c> only when it is strictly required.
		/// Setting <see cref="CalculateShaHashes"/> to <c>true</c> required <see cref="DisableEnumeration"/> to be <c>false</c>.
		/// </remarks>
		public bool DisableEnumeration { get; set; }
		
		/// <summary>
		/// Calculates Sha hashes for transferred files if <c>true</c>, skips hash calculation otherwise.
		/// </summary>
		/// <remarks>
		/// Setting <see cref="CalculateShaHashes"/> to <c>true</c> required <see cref="DisableEnumeration"/> to be <c>false</c>.
		/// </remarks>
		public bool CalculateShaHashes { get; set; }

		/// <summary>
		/// True for any instance whose runtime type is NeverOverwritePathPolicy, not only the
		/// shared instance. False when OverwritePolicy is null.
		/// </summary>
		internal bool IsDefaultOverwritePolicy => IsDefault(Constants.DefaultOverwritingPolicy, OverwritePolicy);

		internal bool IsDefaultExclusionPolicy => IsDefault(Constants.DefaultExclusionPolicy, ExclusionPolicy);
		internal bool IsDefaultCustomAttributesPolicy => IsDefault(Constants.DefaultCustomAttributesPolicy, CustomAttributesPolicy);
		internal int NumberOfAttemptsToObtainCredentials { get; set; } = TransferConstants.NUMBER_OF_ATTEMPTS_TO_OBTAIN_CREDENTIALS;
		internal TimeSpan CredentialsRefreshInterval { get; set; } = TransferConstants.CREDENTIALS_REFRESH_INTERVAL;

		/// <summary>
		/// The comparison is by exact runtime type, so a subclass of a default policy is not
		/// treated as default. The first argument must be non-null.
		/// </summary>
		private static bool IsDefault(object @default, object value) => @default.GetType() == value?.GetType();

		/// <summary>
		/// Policy objects are shared with the copy, not cloned. The get-only timeouts take the
		/// constructor defaults. The speeds pass through the setters again, but because stored
		/// values are already clamped they come out unchanged.
		/// </summary>
		internal TransferOptions Copy()
		{
			return new TransferOptions
			{
				OverwritePolicy = OverwritePolicy,
				ExclusionPolicy = ExclusionPolicy,
				RetryPolicy = RetryPolicy,
				CustomAttributesPolicy = CustomAttributesPolicy,
				Recursive = Recursive,
				SkipTopLevelDirectory = SkipTopLevelDirectory,
				MaxHttpConnections = MaxHttpConnections,
				EnableChecksumValidationOnQualityCheck = EnableChecksumValidationOnQualityCheck,
				EnableFileChecksumValidation = EnableFileChecksumValidation,
				DisableChecksumValidationForDownload = DisableChecksumValidationForDownload,
				DisableEnumeration = DisableEnumeration,
				FollowDirectorySymlinks = FollowDirectorySymlinks,
				MaxParallelOperations = MaxParallelOperations,
				Behavior = Behavior,
				BufferedTelemetryFrequency = BufferedTelemetryFrequency,
				CalculateShaHashes = CalculateShaHashes,
				MaximumDownloadSpeed = _maximumDownloadSpeed,
				MaximumUploadSpeed = _maximumUploadSpeed
			};
		}
	}
}
