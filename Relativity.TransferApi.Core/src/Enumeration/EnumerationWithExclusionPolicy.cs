/*
 * Decorator that wraps the inner enumerator in an ExcludingAsyncEnumerator, so the file exclusion
 * policy is applied to the nodes it yields.
 */
using System.Collections.Generic;
using System.Threading;

using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Enumeration.Operators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces.Policies;

namespace Relativity.TransferApi.Core.Enumeration
{
	internal class EnumerationWithExclusionPolicy : IAsyncEnumeratorProvider
	{
		private readonly IAsyncEnumeratorProvider _enumeratorProvider;
		private readonly IFileExclusionPolicy _fileExclusionPolicy;
		private readonly ITransferItemConverter _transferItemConverter;

		public EnumerationWithExclusionPolicy(IAsyncEnumeratorProvider enumeratorProvider, IFileExclusionPolicy fileExclusionPolicy)
		{
			_enumeratorProvider = enumeratorProvider;
			_fileExclusionPolicy = fileExclusionPolicy;
			// One converter is created per decorator and shared by every enumerator this instance
			// hands out.
			_transferItemConverter = new TransferItemConverter();
		}

		public IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodes, CancellationToken token)
		{
			// The same token goes both to the inner enumerator and to the wrapper.
			return new ExcludingAsyncEnumerator<INode>(
				_enumeratorProvider.GetAsyncEnumerator(nodes, token),
				_fileExclusionPolicy,
				_transferItemConverter,
				token
			);
		}
	}
}
