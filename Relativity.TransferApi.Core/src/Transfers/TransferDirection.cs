namespace Relativity.TransferApi.Core.Transfers
{
	/// <summary>
	/// Upload is 0, so an unset value reads as an upload.
	/// </summary>
	internal enum TransferDirection
	{
		Upload,
		Download
	}
}
