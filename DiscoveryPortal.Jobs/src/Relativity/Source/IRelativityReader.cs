using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	/// <summary>
	/// Marks the data reader that yields Relativity source documents.
	/// </summary>
	internal partial interface IRelativityReader : IDataReader<RelativitySourceDocument>
	{
	}
}
