/*
 * Describes one document by its two ids, its directory and its source file details; as a record,
 * it compares by value.
 */
using System;

namespace DiscoveryPortal.Ixvaro.Document;

[Serializable]
public sealed record IxvaroDocumentDefinition
{
	public string Directory { get; init; }
	public IxvaroDocumentId FamilyId { get; init; }
	public IxvaroDocumentId Id { get; init; }
	public string SourceFilePath { get; init; }
	public string SourceFileName { get; init; }
	public string SourceName { get; init; }
}
