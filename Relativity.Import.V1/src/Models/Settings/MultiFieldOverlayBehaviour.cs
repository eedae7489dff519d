namespace Relativity.Import.V1.Models.Settings
{
	/// <summary>
	/// Zero is reserved for Unknown, so a field left unset never reads as a real behaviour.
	/// </summary>
	public enum MultiFieldOverlayBehaviour
	{
		//Unknown, should never show up as an option
		Unknown = 0,
		UseRelativityDefaults = 1,
		MergeAll = 2,
		ReplaceAll = 3
	}
}
