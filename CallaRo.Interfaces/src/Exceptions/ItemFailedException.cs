namespace CallaRo.Interfaces.Exceptions
{
	using System;

	/// <summary>
	/// Reports an item that failed to transfer.
	/// </summary>
	[Serializable]
	public class ItemFailedException : TransferSdkException
	{
		/// <summary>Initializes a new instance.</summary>
		/// <param name="errorCode">Why the item was not transferred.</param>
		/// <param name="path">The path of the item.</param>
		/// <param name="innerException">The inner exception.</param>
		public ItemFailedException(TransferJobErrorCode errorCode, string path, Exception innerException)
			: base($"{errorCode}: {path}", innerException)
		{
			this.ErrorCode = errorCode;
			this.Path = path;
		}

		/// <summary>Gets why the item was not transferred.</summary>
		public TransferJobErrorCode ErrorCode { get; }

		/// <summary>Gets the path of the item.</summary>
		public string Path { get; }
	}
}
