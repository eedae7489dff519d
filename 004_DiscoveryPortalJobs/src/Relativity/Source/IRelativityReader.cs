using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Source
{
	/// <summary>
	/// Marks the data reader that yields Relativity source documents.
	/// </summary>
	internal interface IRelativityReader : IDataReader<RelativitySourceDocument>
	{
	}
}
