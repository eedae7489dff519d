/*
 * Gives Relativity documents a string-valued identifier built either from a raw string or copied
 * from another ValueRecord<string>.
 */
using DiscoveryPortal.Common;
using VELMELIA.Communicator;

namespace DiscoveryPortal.Jobs.Relativity.Destination;

/// <summary>
/// As a derived record, equality also compares the runtime type, so it never equals a plain
/// ValueRecord&lt;string&gt; holding the same string.
/// </summary>
internal sealed record RelativityTargetDocumentIdentifier : ValueRecord<string>, IDocumentIdentifier
{
	public RelativityTargetDocumentIdentifier(ValueRecord<string> other) : base(other)
	{
	}

	public RelativityTargetDocumentIdentifier(string identifier) : base(identifier)
	{
	}
}
