/*
 * Settings that tell the writer which case to fill or create, where its folder lives, and how
 * documents are filed and tagged.
 */
using DiscoveryPortal.Ixvaro;
using System;

namespace DiscoveryPortal.Jobs.Ixvaro.DataDestination;
internal record IxvaroTargetConfiguration
{
	public string CaseFullPath { get; init; }
	public string CaseName { get; init; }
	/// <summary>
	/// The polling interval used while waiting for a batch to finish; it is five seconds unless
	/// set.
	/// </summary>
	public TimeSpan CompletionWait { get; init; } = TimeSpan.FromSeconds(5);
	public string FolderStructure { get; init; }
	public bool IsNewCase { get; init; }
	public IxvaroCaseId IxvaroCaseId { get; init; }
	public string TagName { get; init; }
}
