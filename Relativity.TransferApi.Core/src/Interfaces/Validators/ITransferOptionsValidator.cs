using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Validators;
using Relativity.TransferApi.Interfaces;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Validators
{
	internal interface ITransferOptionsValidator
	{
		/// <summary>
		/// Returns nothing, so a failed check can only be reported by throwing.
		/// </summary>
		void Validate(TransferOptions options, TransferDirection transferDirection);
	}
}
