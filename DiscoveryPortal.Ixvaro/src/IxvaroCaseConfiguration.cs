/*
 * Adds a case name and configuration path to the inherited credentials.
 */
using System;
using DiscoveryPortal.Domain;

namespace DiscoveryPortal.Ixvaro;

[Serializable]
public record IxvaroCaseConfiguration : Credentials
{
	public string CaseConfigurationPath { get; init; }
	public string CaseName { get; init; }
}
