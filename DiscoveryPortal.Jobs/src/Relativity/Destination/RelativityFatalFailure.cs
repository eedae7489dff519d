/*
 * Wraps one exception, settable only during initialization; it stays null if never set.
 */
using System;

namespace DiscoveryPortal.Jobs.Relativity.Destination;

public sealed class RelativityFatalFailure
{
	public Exception Exception { get; init; } = default!;
}
