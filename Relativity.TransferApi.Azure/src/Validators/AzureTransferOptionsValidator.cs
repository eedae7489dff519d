/*
 * Adds Azure-specific rules to TransferOptionsValidator. The rules are checked in order, and the
 * first one broken throws NotSupportedException; only options that pass them all reach the base
 * validation.
 */
using Serilog;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Validators;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Policies;
using System;
using Relativity.TransferApi.Azure.Properties;

namespace Relativity.TransferApi.Azure.Validators
{
	internal class AzureTransferOptionsValidator : TransferOptionsValidator
	{
		private readonly ICrossPlatform _crossPlatform;

		public AzureTransferOptionsValidator(ICrossPlatform crossPlatform, ILogger logger) : base(logger)
		{
			_crossPlatform = crossPlatform;
		}

		protected override void ValidateInternal(TransferOptions options, TransferDirection direction)
		{
			// An upload on Windows with FollowDirectorySymlinks passes this check but fails the
			// next one.
			if (options.FollowDirectorySymlinks && direction != TransferDirection.Upload)
			{
				throw new NotSupportedException(Resources.FollowingDirectorySymlinksSupportedOnlyForUpload);
			}

			// FollowDirectorySymlinks is only for Linux
			if (_crossPlatform.IsWindows && options.FollowDirectorySymlinks)
			{
				throw new NotSupportedException(Resources.FollowingDirectorySymlinksSupportedOnlyOnLinux);
			}

			// Download accepts only NoCustomAttributesPolicy, so any other policy object,
			// including a derived one, is rejected.
			if (direction == TransferDirection.Download &&
			    !(options.CustomAttributesPolicy is NoCustomAttributesPolicy))
			{
				throw new NotSupportedException(Resources.CustomAttributesPolicyIsInvalidInDownload);
			}

			if (direction == TransferDirection.Download && options.CalculateShaHashes)
			{
				throw new NotSupportedException(Resources.CalculateShaHashesIsNotSupportedInDownload);
			}

			// This option applies only to downloads, so setting it on an upload is treated as an
			// error rather than ignored.
			if (direction == TransferDirection.Upload && options.DisableChecksumValidationForDownload)
			{
				throw new NotSupportedException(Resources.DisableChecksumValidationIsInvalidInUpload);
			}

			// The base rules run last, so an Azure rule failure takes precedence over a base rule
			// failure.
			base.ValidateInternal(options, direction);
		}
	}
}
