/*
 * Groups a stream of TransferProgress values into lists and returns an observable of those
 * batches.
 */
using System;
using System.Collections.Generic;
using Relativity.TransferApi.Core.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.Interfaces.ProgressReporting
{
    internal interface IBufferMethod
    {
        IObservable<IList<TransferProgress>> Buffer(IObservable<TransferProgress> observable);
    }
}
