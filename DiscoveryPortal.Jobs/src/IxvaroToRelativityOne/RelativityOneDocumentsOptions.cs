namespace DiscoveryPortal.Jobs.IxvaroToRelativityOne;

/// <summary>
/// Chooses which content kinds the Ixvaro export includes; all three default to false, so nothing is
/// included unless set.
/// </summary>
public class RelativityOneDocumentsOptions
{
	public bool IncludeFullText { get; set; }

	public bool IncludeImages { get; set; }

	public bool IncludeNatives { get; set; }
}
