/*
 * Records a transfer context as a legacy-schema telemetry event. The constructor copies each
 * TransferContext setting into a dimension with an old-style key, grouped as direction and
 * location, retry policy, and transfer options. The correlation id and timestamp go to the
 * LegacyTelemetryItem base, and Name plus DisplayName label the event for legacy telemetry
 * consumers.
 */
namespace Relativity.TransferApi.Core.Telemetry.Events
{
	using System;

	using Relativity.TransferApi.Interfaces.Telemetry;

	/// <summary>
	/// Represents a TransferContext object in old schema.
	/// </summary>
	[Obsolete("Legacy telemetry uses attribute names non-compliant with GarmeVex schema and shouldn't be used." +
	          "Use class with no 'Legacy' prefix instead. For more information see REL-690695.")]
	internal class LegacyTransferContextEvent : LegacyTelemetryItem, ITelemetryEvent
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyTransferContextEvent"/> class.
		/// </summary>
		/// <param name="correlationId">Correlation Id.</param>
		/// <param name="timestamp">Transfer operation timestamp.</param>
		/// <param name="context">Transfer context.</param>
		public LegacyTransferContextEvent(Guid correlationId, DateTime timestamp, TransferContext context)
			: base(correlationId, timestamp)
		{
			AddDimension("TransferDirection", context.Direction);
			AddDimension("WellKnownRelativityLocation", context.RootLocation);

			// Retry policy settings share the RetryPolicy prefix, so their three keys can be
			// grouped together.
			AddDimension("RetryPolicyType", context.PolicyType);
			AddDimension("RetryPolicyDeltaBackoff", context.DeltaBackoff);
			AddDimension("RetryPolicyMaxAttempts", context.MaxAttempts);

			// Transfer options use the Options prefix, which keeps them apart from the direction
			// and retry keys above.
			AddDimension("OptionsDisableChecksumValidationForDownload", context.DisableChecksumValidationForDownload);
			AddDimension("OptionsDisableEnumeration", context.DisableEnumeration);
			AddDimension("OptionsFollowDirectorySymlinks", context.FollowDirectorySymlinks);
			AddDimension("OptionsIsDefaultCustomAttributesPolicy", context.IsDefaultCustomAttributesPolicy);
			AddDimension("OptionsIsDefaultExclusionPolicy", context.IsDefaultExclusionPolicy);
			AddDimension("OptionsIsDefaultOverwritePolicy", context.IsDefaultOverwritePolicy);
			AddDimension("OptionsOnlyFiles", context.OnlyFiles);
			AddDimension("OptionsRecursive", context.Recursive);

			// These two also take the Options prefix, so they group with the option flags above
			// despite the blank line.
			AddDimension("OptionsCalculateShaHashes", context.CalculateShaHashes);
			AddDimension("OptionsSkipTopLevelDirectory", context.SkipTopLevelDirectory);
		}

		public override string DisplayName => "Transfer Context";

		public override string Name => "TransferContext";
	}
}
