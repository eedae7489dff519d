using System;
using System.Collections.Generic;

namespace DiscoveryPortal.Ixvaro;

/// <summary>
/// Case as read from Ixvaro, with its directory, client and tag names.
/// </summary>
[Serializable]
public class IxvaroCase
{
	public string CaseDirectory {get; init;}
	public IxvaroCaseId CaseId { get; init; }
	public string Client { get; init; }
	public string Description {get; init;}
	public string Name { get; init; }
	public IReadOnlyCollection<string> TagNames {get; init;}

}
