/*
 * Handler that receives the failure raised when a write fails fatally.
 */
namespace DiscoveryPortal.Jobs.Relativity.Destination;

internal delegate void FatalFailureDelegate(RelativityFatalFailure exception);
