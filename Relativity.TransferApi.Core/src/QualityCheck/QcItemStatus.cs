namespace Relativity.TransferApi.Core.QualityCheck
{
	/// <summary>
	/// Per-item outcome; the members keep the default values 0, 1 and 2.
	/// </summary>
	internal enum QcItemStatus
	{
		Transferred,
		Failed,
		Skipped
	}
}
