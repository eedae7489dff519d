/*
 * Transfer request built from an async stream of TransferItems. The base request receives a
 * synchronous sequence of each item's Source node, projected with Select and converted with
 * ToEnumerable. ListOfItems keeps the full items for code that needs more than the sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dasync.Collections;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Transfers
{
    internal class TransferItemsRequest : TransferRequest
    {
        public TransferItemsRequest(
            Guid correlationId,
            IAsyncEnumerable<TransferItem> listOfItems,
            IDirectory destinationRoot,
            TransferOptions configuration)
            : base(
                correlationId,
                System.Linq.AsyncEnumerable.ToEnumerable(
                    IAsyncEnumerableExtensions.Select<TransferItem, INode>(listOfItems, i => i.Source)),
                destinationRoot,
                configuration)
        {
            this.ListOfItems = listOfItems;
        }

        public IAsyncEnumerable<TransferItem> ListOfItems { get; }
    }
}
