namespace Relativity.TransferApi.Interfaces.Dto
{
	/// <summary>
	/// Represents a data transfer reference.
	/// </summary>
	public interface ITransferItemReference
	{
		/// <summary>
		/// Gets the full path representation of the item that will be transferred.
		/// </summary>
		string AbsolutePath { get; }

		/// <summary>
		/// Gets a value indicating whether the item this reference points to is of <b>File</b> type or not.
		/// </summary>
		bool? IsFile { get; }
	}
}
