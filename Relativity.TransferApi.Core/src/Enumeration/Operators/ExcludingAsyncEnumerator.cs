/*
 * Filters an async sequence by dropping the items that a file exclusion policy rejects. Each item
 * is converted to a transfer reference; only files are offered to the policy, everything else
 * passes, and with no policy every item passes. Current reads straight from the source, so it
 * shows the last accepted item.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Policies;
using Relativity.TransferApi.Core.Interfaces.Utility;

namespace Relativity.TransferApi.Core.Enumeration.Operators
{
	internal sealed class ExcludingAsyncEnumerator<T> : IAsyncEnumerator<T>
    {
        private readonly CancellationToken _cancellationToken;
        private readonly IFileExclusionPolicy _fileExclusionPolicy;
        private readonly IAsyncEnumerator<T> _sourceEnumerator;
        private readonly ITransferItemConverter _transferItemConverter;

        internal ExcludingAsyncEnumerator(IAsyncEnumerator<T> source, IFileExclusionPolicy fileExclusionPolicy, ITransferItemConverter transferItemConverter, CancellationToken cancellationToken)
        {
            _sourceEnumerator = source;
            _fileExclusionPolicy = fileExclusionPolicy;
            _transferItemConverter = transferItemConverter;
            _cancellationToken = cancellationToken;
        }

        public T Current => _sourceEnumerator.Current;

        public async ValueTask<bool> MoveNextAsync()
        {
            while (true)
            {
                // Cancellation is checked before each pull, including between skipped items.
                _cancellationToken.ThrowIfCancellationRequested();

                if (!await _sourceEnumerator.MoveNextAsync())
                {
                    return false;
                }

                if (_fileExclusionPolicy is null)
                {
                    return true;
                }
                
                IReadOnlyReference transferItem = _transferItemConverter.Convert(_sourceEnumerator.Current);
                // Anything whose IsFile is not true, including directories, passes without
                // consulting the policy.
                if (transferItem.IsFile != true)
                {
                    return true;
                }

                // Example: a source of [folderA, file1 excluded, file2] yields folderA and then
                // file2; file1 is skipped by looping again.
                if (!await _fileExclusionPolicy.ShouldExcludeAsync(transferItem).ConfigureAwait(false))
                {
                    return true;
                }
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Disposing this enumerator also disposes the source.
            await _sourceEnumerator.DisposeAsync();
        }
    }
}
