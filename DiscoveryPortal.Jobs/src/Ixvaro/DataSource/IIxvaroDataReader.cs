/*
 * Reads source documents and announces initialization messages as text.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Ixvaro.DataSource;

public delegate void InitializationMessageDelegate(string message);

internal interface IIxvaroDataReader: IDataReader<IxvaroCommunicatorDocument>
{
	event InitializationMessageDelegate InitializationMessage;
}
