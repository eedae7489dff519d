/*
 * Groups transfer progress into lists over wall-clock windows of the given interval using Rx
 * Buffer; a window with no events still emits an empty list.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Relativity.TransferApi.Azure.Interfaces.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.ProgressReporting
{
	internal class TimeBufferMethod : IBufferMethod
	{
		private readonly TimeSpan _bufferInterval;

		public TimeBufferMethod(TimeSpan bufferInterval)
		{
			_bufferInterval = bufferInterval;
		}

		public IObservable<IList<TransferProgress>> Buffer(IObservable<TransferProgress> observable) => observable.Buffer(_bufferInterval);
	}
}
