/*
 * Wraps another directory enumerator getter so that getting a folder's entry enumerator runs under
 * a Polly synchronous policy. The wrapped getter does the real work, and the policy decides
 * whether a failed attempt is repeated.
 */
using System.Collections.Generic;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;

namespace Relativity.TransferApi.Core.Enumeration.Enumerators
{
	// Decorates DirectoryEnumeratorGetter functionality and wraps GetEnumerator execution with retry.
    internal class DirectoryEnumeratorGetterWithRetryPolicy : IDirectoryEnumeratorGetter
    {
        private readonly IDirectoryEnumeratorGetter _directoryEnumeratorGetter;
        private readonly ISyncPolicy _retryPolicy;

        public DirectoryEnumeratorGetterWithRetryPolicy(IDirectoryEnumeratorGetter directoryEnumeratorGetter, ISyncPolicy retryPolicy)
        {
            _directoryEnumeratorGetter = directoryEnumeratorGetter;
            _retryPolicy = retryPolicy;
        }

        public IEnumerator<string> GetEnumerator(string nodeAbsolutePath)
        {
            // Only the call that produces the enumerator runs inside the policy; exceptions thrown
            // later while iterating it are not retried.
            return _retryPolicy.Execute(() => _directoryEnumeratorGetter.GetEnumerator(nodeAbsolutePath));
        }
    }
}
