using Relativity.TransferApi.Interfaces.TransferStates;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Chooses between the value counted by the enumeration and the one counted by the transfer.
	/// </summary>
	internal interface IResultVerificationStrategy
	{
		long ChooseValue(long? fromEnumeration, long fromTransfer, string valueName, ITransferState transferState);
	}
}
