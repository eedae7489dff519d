/*
 * Checks TransferOptions in two stages: four policy members must be non-null, then
 * MaxHttpConnections must lie between 1 and Constants.MaxHttpConnections inclusive. Any failure is
 * logged and rethrown unchanged, and subclasses can add checks by overriding ValidateInternal.
 */
using Relativity.TransferApi.Core.Interfaces.Validators;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Validators
{
	/// <inheritdoc cref="ITransferOptionsValidator"/>
	internal class TransferOptionsValidator : ITransferOptionsValidator
	{
		private readonly ILogger _logger;
		private const uint _MIN_VALID_HTTP_CONNECTIONS = 1;

		public TransferOptionsValidator(ILogger logger)
		{
			_logger = logger;
		}

		/// <inheritdoc cref="ITransferOptionsValidator"/>
		public void Validate(TransferOptions options, TransferDirection transferDirection)
		{
			try
			{
				ValidateInternal(options, transferDirection);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Failed to validate TransferOptions.");
				throw;
			}
		}

		/// <summary>
		/// Validate the transfer options.
		/// </summary>
		/// <exception cref="ArgumentNullException">InvalidTransferOptions.</exception>
		/// <param name="options">Transfer options passed by the user.</param>
		/// <param name="direction">The direction of the transfer.</param>
		protected virtual void ValidateInternal(TransferOptions options, TransferDirection direction)
		{
			CheckForNulls(options);
			// Runs after the null checks; a MaxHttpConnections of 0 throws
			// ArgumentOutOfRangeException with "MaxHttpConnections" as the parameter name.
			options.RequireValueBetween(x => x.MaxHttpConnections, _MIN_VALID_HTTP_CONNECTIONS, Constants.MaxHttpConnections);
		}

		private static void CheckForNulls(TransferOptions instanceToValidate)
		{
			// Checks stop at the first null member, whose name, for instance "OverwritePolicy",
			// becomes the ArgumentNullException parameter name.
			instanceToValidate.RequireNonNullMember(x => x.OverwritePolicy);
			instanceToValidate.RequireNonNullMember(x => x.ExclusionPolicy);
			instanceToValidate.RequireNonNullMember(x => x.RetryPolicy);
			instanceToValidate.RequireNonNullMember(x => x.CustomAttributesPolicy);
		}
	}
}
