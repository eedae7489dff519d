/*
 * Writes the main settings of a TransferOptions as structured properties of one Information event,
 * so a transfer's whole configuration appears in a single log entry.
 */
using Serilog;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class TransferOptionsExtensions
	{
		public static void DumpTo(this TransferOptions transferOptions, ILogger logger)
		{
			// A missing logger or options object is a silent no-op rather than an error.
			if (logger == null || transferOptions == null)
			{
				return;
			}

			// RetryPolicy is read without a null check, so it must be set; each ForContext returns
			// a new logger enriched with one LoggerProperty, and the chain ends in a single log
			// call.
			logger
				.ForContext(LoggerProperty.OptionsRetryPolicyType, transferOptions.RetryPolicy.PolicyType)
				.ForContext(LoggerProperty.OptionsRetryPolicyDeltaBackoff, transferOptions.RetryPolicy.DeltaBackoff)
				.ForContext(LoggerProperty.OptionsRetryPolicyMaxAttempts, transferOptions.RetryPolicy.MaxAttempts)
				.ForContext(LoggerProperty.OptionsDisableChecksumValidationForDownload, transferOptions.DisableChecksumValidationForDownload)
				.ForContext(LoggerProperty.OptionsDisableEnumeration, transferOptions.DisableEnumeration)
				.ForContext(LoggerProperty.OptionsFollowDirectorySymlinks, transferOptions.FollowDirectorySymlinks)
				.ForContext(LoggerProperty.OptionsIsDefaultCustomAttributesPolicy, transferOptions.IsDefaultCustomAttributesPolicy)
				.ForContext(LoggerProperty.OptionsIsDefaultExclusionPolicy, transferOptions.IsDefaultExclusionPolicy)
				.ForContext(LoggerProperty.OptionsIsDefaultOverwritePolicy, transferOptions.IsDefaultOverwritePolicy)
				.ForContext(LoggerProperty.OptionsBehavior, transferOptions.Behavior)
				.ForContext(LoggerProperty.OptionsRecursive, transferOptions.Recursive)
				.ForContext(LoggerProperty.OptionsCalculateShaHashes, transferOptions.CalculateShaHashes)
				.ForContext(LoggerProperty.OptionsSkipTopLevelDirectory, transferOptions.SkipTopLevelDirectory)
				.ForContext(LoggerProperty.OptionsMaximumDownloadSpeed, transferOptions.MaximumDownloadSpeed)
				.ForContext(LoggerProperty.OptionsMaximumUploadSpeed, transferOptions.MaximumUploadSpeed)
				.Information("Transfer options.");
		}
	}
}
