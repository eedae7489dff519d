using System;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Builds an <see cref="ITransferStatusHandler"/> from the callbacks given for failed,
	/// succeeded and skipped elements and for statistics updates.
	/// </summary>
	public interface ITransferStatusHandlerBuilder
	{
		ITransferStatusHandlerBuilder OnFailedElement(Action<TransferElementState> action);

		ITransferStatusHandlerBuilder OnSucceededElement(Action<TransferElementState> action);

		ITransferStatusHandlerBuilder OnSkippedElement(Action<TransferElementState> action);

		ITransferStatusHandlerBuilder OnStatisticsUpdate(Action<TransferStatistics> action);

		ITransferStatusHandler Create();
	}
}
