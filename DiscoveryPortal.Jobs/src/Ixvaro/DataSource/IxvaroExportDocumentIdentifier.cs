using DiscoveryPortal.Common;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource;
/// <summary>
/// Identifies an exported IXVARO document by the text of its identity field value.
/// </summary>
internal sealed record IxvaroExportDocumentIdentifier : ValueRecord<string>, IDocumentIdentifier
{
	public IxvaroExportDocumentIdentifier(string value)
		: base(value)
	{
	}
}
