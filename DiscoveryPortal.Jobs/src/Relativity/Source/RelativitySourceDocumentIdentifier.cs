/*
 * Wraps a string id as a value record usable as a document identifier; the reader builds one from
 * each document's IdentityField.
 */
using DiscoveryPortal.Common;

using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	internal sealed record RelativitySourceDocumentIdentifier : ValueRecord<string>, IDocumentIdentifier
	{
		public RelativitySourceDocumentIdentifier(ValueRecord<string> other) : base(other)
		{
		}

		public RelativitySourceDocumentIdentifier(string identifier) : base(identifier)
		{
		}
	}
}
