/*
 * Telemetry event describing how a transfer job was configured: direction, object type, storage
 * root, retry settings and each option flag or speed limit, with one dimension per value.
 */
using System;

namespace Relativity.TransferApi.Core.Telemetry.Events
{
	class TransferContextEvent : TelemetryItem
	{
		public TransferContextEvent(Guid correlationId, DateTime timestamp, TransferContext context) : base(correlationId, timestamp)
		{
			AddDimension("job.option", context.Direction);
			AddDimension("job.object_type", context.ObjectType);
			AddDimension("storage.root_location", context.RootLocation);
			// The policy type is sent as its lower-cased name, converted with current-culture
			// rules, while the backoff and attempt count are sent as given.
			AddDimension("retry.policy", context.PolicyType.ToString().ToLower());
			AddDimension("retry.backoff", context.DeltaBackoff);
			AddDimension("retry.max", context.MaxAttempts);

			AddDimension("tapi.options.disable_checksum_validation_for_download", context.DisableChecksumValidationForDownload);
			AddDimension("tapi.options.disable_enumeration", context.DisableEnumeration);
			AddDimension("tapi.options.follow_directory_symlinks", context.FollowDirectorySymlinks);
			// The IsDefault flags report only whether each policy is the default, not the policy's
			// contents.
			AddDimension("tapi.options.is_default_custom_attributes_policy", context.IsDefaultCustomAttributesPolicy);
			AddDimension("tapi.options.is_default_exclusion_policy", context.IsDefaultExclusionPolicy);
			AddDimension("tapi.options.is_default_overwrite_policy", context.IsDefaultOverwritePolicy);
			AddDimension("tapi.options.only_files", context.OnlyFiles);
			AddDimension("tapi.options.recursive", context.Recursive);
			AddDimension("tapi.options.calculateshahashes", context.CalculateShaHashes);
			AddDimension("tapi.options.skip_top_level_directory", context.SkipTopLevelDirectory);
			AddDimension("tapi.options.maximum_download_speed", context.MaximumDownloadSpeed);
			AddDimension("tapi.options.maximum_upload_speed", context.MaximumUploadSpeed);
		}

		public override string Name => "TransferContext";
	}
}
