/*
 * Names the case, export, export definition and batch size that a source job reads from.
 */
using DiscoveryPortal.Ixvaro;

namespace DiscoveryPortal.Jobs.Ixvaro;

public interface IIxvaroSourceJobConfiguration
{
	IxvaroCaseId IxvaroCaseId { get; }
	int IxvaroDocumentBatchSize { get; }
	IxvaroExportDefinition IxvaroExportDefinition { get; }
	IxvaroExportId IxvaroExportId { get; }
}
