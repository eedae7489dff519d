/*
 * Wraps a string as a typed document identifier usable wherever the communicator expects an
 * IDocumentIdentifier.
 */
using DiscoveryPortal.Common;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;
internal sealed record IxvaroImportDocumentIdentifier : ValueRecord<string>, IDocumentIdentifier
{
	public IxvaroImportDocumentIdentifier(string value)
		: base(value)
	{
	}
}
