namespace Relativity.TransferApi.Interfaces
{
	/// <summary>
	/// Selects whether empty directories take part in a transfer. AllItems is the zero default.
	/// </summary>
	public enum TransferBehavior
	{
		/// <summary>
		/// Upload or download <strong>all</strong> items from source.
		/// </summary>
		AllItems = 0,

		/// <summary>
		/// All empty directories will be not uploaded or downloaded. Only files will participate in transfer.
		/// </summary>
		NoEmptyDirectories = 1
	}
}
