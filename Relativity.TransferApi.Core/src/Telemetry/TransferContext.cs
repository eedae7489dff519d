/*
 * Flattens a transfer's direction, object type, root location and options into a read-only
 * snapshot for telemetry. Retry settings are copied as plain values, with the backoff in whole
 * milliseconds. The behavior option is reduced to a single flag. Speed limits are stored as
 * clamped ints, so these nullable getters never return null.
 */
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class TransferContext
	{
		private int _maximumDownloadSpeed;
		private int _maximumUploadSpeed;

		public TransferContext(TransferDirection direction, TransferObjectType objectType, string rootLocation, TransferOptions transferOptions)
		{
			Direction = direction;
			ObjectType = objectType;
			RootLocation = rootLocation;

			PolicyType = transferOptions.RetryPolicy.PolicyType;
			// The int cast truncates fractional milliseconds: 1.5 s gives 1500, and 2.7 ms gives
			// 2.
			DeltaBackoff = (int)transferOptions.RetryPolicy.DeltaBackoff.TotalMilliseconds;
			MaxAttempts = transferOptions.RetryPolicy.MaxAttempts;
			DisableChecksumValidationForDownload = transferOptions.DisableChecksumValidationForDownload;
			DisableEnumeration = transferOptions.DisableEnumeration;
			FollowDirectorySymlinks = transferOptions.FollowDirectorySymlinks;
			IsDefaultCustomAttributesPolicy = transferOptions.IsDefaultCustomAttributesPolicy;
			IsDefaultExclusionPolicy = transferOptions.IsDefaultExclusionPolicy;
			IsDefaultOverwritePolicy = transferOptions.IsDefaultOverwritePolicy;
			// True only for NoEmptyDirectories; every other behavior value gives false.
			OnlyFiles = transferOptions.Behavior == TransferBehavior.NoEmptyDirectories;
			Recursive = transferOptions.Recursive;
			CalculateShaHashes = transferOptions.CalculateShaHashes;
			SkipTopLevelDirectory = transferOptions.SkipTopLevelDirectory;
			MaximumDownloadSpeed = transferOptions.MaximumDownloadSpeed;
			MaximumUploadSpeed = transferOptions.MaximumUploadSpeed;
		}

		public TransferDirection Direction { get; }

		public TransferObjectType ObjectType { get; }

		public string RootLocation { get; }

		public RetryPolicyType PolicyType { get; }

		public int DeltaBackoff { get; }

		public int MaxAttempts { get; }

		public bool DisableChecksumValidationForDownload { get; }

		public bool DisableEnumeration { get; }

		public bool FollowDirectorySymlinks { get; }

		public bool IsDefaultCustomAttributesPolicy { get; }

		public bool IsDefaultExclusionPolicy { get; }

		public bool IsDefaultOverwritePolicy { get; }

		public bool OnlyFiles { get; }

		public bool Recursive { get; }

		public bool CalculateShaHashes { get; }

		public bool SkipTopLevelDirectory { get; }

		/// <summary>
		/// Null is stored as 0, and values above int.MaxValue are clamped to 2147483647. For
		/// example, 5,000,000,000 reads back as 2147483647. Values in range, including negatives,
		/// pass through unchanged. The getter widens the int back to long?, so a null input reads
		/// back as 0, not null.
		/// </summary>
		public long? MaximumDownloadSpeed
		{
			get => _maximumDownloadSpeed;
			private set {
				if (value == null)
				{
					_maximumDownloadSpeed = 0;
				}
				else if (value > int.MaxValue)
				{
					_maximumDownloadSpeed = int.MaxValue;
				}
				else
				{
					_maximumDownloadSpeed = (int)value.Value;
				}
			}
		}

		/// <summary>
		/// Follows the same null-to-zero and int.MaxValue clamping rules as MaximumDownloadSpeed.
		/// </summary>
		public long? MaximumUploadSpeed
		{
			get => _maximumUploadSpeed;
			private set
			{
				if (value == null)
				{
					_maximumUploadSpeed = 0;
				}
				else if (value > int.MaxValue)
				{
					_maximumUploadSpeed = int.MaxValue;
				}
				else
				{
					_maximumUploadSpeed = (int)value.Value;
				}
			}
		}
	}
}
