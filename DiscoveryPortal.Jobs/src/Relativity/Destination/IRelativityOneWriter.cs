/*
 * Writer of document batches that needs initialization and raises a fatal-failure event.
 */
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Destination;

internal interface IRelativityOneWriter : IRequireInitializationDataWriter<RelativityTargetDocument[]>
{
    event FatalFailureDelegate OnFatalFailure;
}
